/*
 * A paired device entry holding an address, used for removal and as the merge key (compared
 * ignoring case), and a display name.
 */
using Jalterex.WPF.Base;

namespace NORBETRA.Configurator.Bluetooth
{
	public class PairedDevice : Model
	{
		public string Address
		{
			get { return _address; }
			set { SetProperty(ref _address, value); }
		}

		public string Name
		{
			get { return _name; }
			set { SetProperty(ref _name, value); }
		}

		private string _address;
		private string _name;
	}
}

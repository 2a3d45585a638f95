/*
 * A scanned device entry holding an address, which is the merge key (compared ignoring case), and
 * a display name.
 */
using Jalterex.WPF.Base;

namespace NORBETRA.Configurator.Bluetooth
{
	public class FoundDevice : Model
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

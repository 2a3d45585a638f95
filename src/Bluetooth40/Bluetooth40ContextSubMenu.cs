/*
 * One sub-entry under a connection's menu, holding service and characteristic ids and a header
 * derived from the connection type.
 */
using Jalterex.WPF.Base;
using Jalterex.Wpf.Localization;

namespace NORBETRA.Configurator.Bluetooth40
{
	public class Bluetooth40ContextSubMenu : Model
	{
		public string Header
		{
			get { return _header; }
			set { SetProperty(ref _header, value); }
		}

		public string ConnectionType
		{
			get { return _connectionType; }
			set
			{
				SetProperty(ref _connectionType, value);
				// The header is looked up under label. followed by the type, with no fallback
				// text. It is replaced each time ConnectionType is set.
				Header = LanguageDictionary.Current.Translate(string.Format("label.{0}", _connectionType), null, null);
			}
		}

		public int ServiceId
		{
			get { return _serviceId; }
			set { SetProperty(ref _serviceId, value); }
		}

		public int CharacteristicId
		{
			get { return _characteristicId; }
			set { SetProperty(ref _characteristicId, value); }
		}

		private string _header;
		private string _connectionType;
		private int _serviceId;
		private int _characteristicId;
	}
}

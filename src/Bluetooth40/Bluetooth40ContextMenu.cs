/*
 * Describes one connection's entry in a context menu: a header, connection and address ids, and a
 * list of sub-entries. Setting ConnectionId also rebuilds the header from a localized key.
 */
using System.Collections.ObjectModel;
using Jalterex.WPF.Base;
using Jalterex.Wpf.Localization;

namespace NORBETRA.Configurator.Bluetooth40
{
	public class Bluetooth40ContextMenu : Model
	{
		public Bluetooth40ContextMenu()
		{
			SubMenus = new ObservableCollection<Bluetooth40ContextSubMenu>();
		}

		public string Header
		{
			get { return _header; }
			set { SetProperty(ref _header, value); }
		}

		public int ConnectionId
		{
			get { return _connectionId; }
			set
			{
				SetProperty(ref _connectionId, value);
				// The header is rebuilt on every ConnectionId set, overwriting any header set
				// directly. For id 3, the key is label.connection_#3 and the fallback is
				// Connection #3.
				Header = LanguageDictionary.Current.Translate(string.Format("label.connection_#{0}", _connectionId), null,
					string.Format("Connection #{0}", _connectionId));
			}
		}

		public int AddressId
		{
			get { return _addressId; }
			set { SetProperty(ref _addressId, value); }
		}

		public ObservableCollection<Bluetooth40ContextSubMenu> SubMenus
		{
			get { return _subMenus; }
			set { SetProperty(ref _subMenus, value); }
		}

		private string _header;
		private int _connectionId;
		private int _addressId;
		private ObservableCollection<Bluetooth40ContextSubMenu> _subMenus;
	}
}

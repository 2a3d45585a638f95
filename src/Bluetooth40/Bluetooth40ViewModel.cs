/*
 * Drives a panel that scans for Bluetooth Low Energy devices, lists the services and
 * characteristics of a chosen device, and copies the chosen identifiers into generated
 * configuration controls. RunTimeConstructor resolves the device and command executor and builds
 * the commands. CreateControls then generates Model.Controls and derives a context menu of
 * connections from the same UI control tree. Scan fills Model.FoundBleDevices, and Get services
 * fills the selected device's BleServices. The copy command writes the selected address, service
 * and characteristic into the controls named by one connection submenu, and the _discovering flag
 * is shared by both async handlers and gates both commands.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Configuration.Generator;
using Configuration.Generator.Shared.XmlModels;
using NORBETRA.Configurator.Bluetooth40.Models;
using NORBETRA.Configurator.Container;
using SerialPortWrapper;
using Jalterex.Functional;
using Jalterex.WPF.Base;
using Jalterex.WPF.Base.Utils;
using UI.Core;
using UI.Core.Device;
using UI.Core.Factory.Controls;
using UI.Core.Helpers.Types;
using UI.Core.Interfaces;
using Unity;

namespace NORBETRA.Configurator.Bluetooth40 {
	[DynamicContent(typeof(Bluetooth40View))]
	public class Bluetooth40ViewModel : ConfigurableViewModelAbstract<Bluetooth40Configuration, Bluetooth40Model> {
		private readonly IConfigurationProvider _configurationProvider = DependencyFactory.Container.Resolve<IConfigurationProvider>();

		/// <summary>
		/// Resolved as the CommandExecutor resource but held as IBluetoothDiscoverable, which
		/// covers the two discovery calls made below.
		/// </summary>
		private IBluetoothDiscoverable _commandExecutor;
		private CurrentDevice _currentDevice;
		/// <summary>
		/// True while a scan or a service query runs. Both async commands' CanExecute predicates
		/// return false while it is set, and each handler clears it in finally.
		/// </summary>
		private bool _discovering = false;
		private ObservableCollection<Bluetooth40ContextMenu> _contextMenu;

		public sealed override Bluetooth40Model Model { get; set; }

		public ObservableCollection<Bluetooth40ContextMenu> ContextMenu {
			get => _contextMenu;
			set => SetProperty(ref _contextMenu, value);
		}

		public override void RunTimeConstructor() {
			_currentDevice = ResourceLocator.Find<CurrentDevice>(nameof(CurrentDevice));
			_commandExecutor = ResourceLocator.Find<CommandExecutor>(nameof(CommandExecutor));
			Model = new Bluetooth40Model();

			ScanAsyncCommand = new AsyncCommand(OnScanAsyncCommand, () => !_discovering);
			// Querying services needs a selected device because the handler dereferences
			// Model.SelectedFoundBleDevice with no null check.
			GetServicesAsyncCommand = new AsyncCommand(OnGetServicesAsyncCommand, () => !_discovering && Model.SelectedFoundBleDevice != null);
			CopyValuesToConnectionCommand = new RelayCommand<Bluetooth40ContextSubMenu>(OnCopyValuesToConnectionCommand);
			CopyToClipboard = new RelayCommand<string>(OnCopyToClipboard);
			ContextMenu = new ObservableCollection<Bluetooth40ContextMenu>();
		}

		public override void DesignTimeConstructor() {
			_currentDevice = ResourceLocator.Find<CurrentDevice>(nameof(CurrentDevice), true);
			_commandExecutor = ResourceLocator.Find<CommandExecutor>(nameof(CommandExecutor), true);
			Model = new Bluetooth40Model();

			// No commands are built here, so at design time they stay null; instead the device is
			// preset as connected over COM with protocol 0.12.
			_currentDevice.Connected = true;
			_currentDevice.ConnectionType = ConnectionType.Com;
			_currentDevice.ProtocolVersion = new Version(0, 12);
		}

		public override void OnChangedInit() {
			// Shows the Bluetooth controls only when a device is connected and reports the
			// BleScanEnabled feature flag.
			Model.BluetoothControlVisible = _currentDevice.Connected && _currentDevice.StatusProtocolFeatures.HasFlag(UI.Core.Conventions.StatusProtocolFeatures.BleScanEnabled);
		}

		/// <summary>
		/// Always returns Ok. Each call replaces the context menu with one rebuilt from the same
		/// UiControls.
		/// </summary>
		public Result CreateControls(Bluetooth40Configuration configuration) {
			Model.Controls = Generators.GenerateControls(configuration.UiControls, _configurationProvider);
			ContextMenu = UpdateContextMenu(configuration.UiControls);

			return Result.Ok();
		}

		/// <summary>
		/// Builds one top-level entry per connection id from controls that have a Connection above
		/// zero but no Service or Characteristic, using their ParameterId as the address control.
		/// The first control seen for an id wins, and nested trees are searched recursively with
		/// the same first-wins rule. Each entry then gets its submenus from the whole tree at this
		/// level.
		/// </summary>
		private ObservableCollection<Bluetooth40ContextMenu> UpdateContextMenu(ICollection<UiControl> uiControls) {
			ObservableCollection<Bluetooth40ContextMenu> result = new ObservableCollection<Bluetooth40ContextMenu>();
			foreach (UiControl uiControl in uiControls) {
				if (uiControl.Connection > 0 && string.IsNullOrEmpty(uiControl.Service) && string.IsNullOrEmpty(uiControl.Characteristic)) {
					if (result.FirstOrDefault(x => x.ConnectionId == uiControl.Connection) == null) {
						result.Add(new Bluetooth40ContextMenu() { ConnectionId = uiControl.Connection, AddressId = uiControl.ParameterId });
					}
				}

				if (uiControl.NestedControls.Count > 0) {
					foreach (Bluetooth40ContextMenu menu in UpdateContextMenu(uiControl.NestedControls).Where(item => result.FirstOrDefault(x => x.ConnectionId == item.ConnectionId) == null)) {
						result.Add(menu);
					}
				}
			}

			foreach (Bluetooth40ContextMenu bluetooth40ContextMenu in result) {
				bluetooth40ContextMenu.SubMenus = UpdateContextSubMenu(bluetooth40ContextMenu, uiControls);
			}

			return result;
		}

		/// <summary>
		/// Groups one connection's controls that name a Service or Characteristic into submenus
		/// matched case-insensitively by that name, so a service control and a characteristic
		/// control with the same label share one submenu. For example, control 10 with Service "X"
		/// followed by control 11 with Characteristic "x" yields one submenu with ServiceId 10 and
		/// CharacteristicId 11.
		/// </summary>
		private ObservableCollection<Bluetooth40ContextSubMenu> UpdateContextSubMenu(Bluetooth40ContextMenu bluetooth40ContextMenu, IEnumerable<UiControl> uiControls) {
			ObservableCollection<Bluetooth40ContextSubMenu> result = new ObservableCollection<Bluetooth40ContextSubMenu>();
			foreach (UiControl uiControl in uiControls) {
				if (uiControl.Connection == bluetooth40ContextMenu.ConnectionId) {
					if (!string.IsNullOrEmpty(uiControl.Service) || !string.IsNullOrEmpty(uiControl.Characteristic)) {
						Bluetooth40ContextSubMenu menu = result.FirstOrDefault(x => string.Equals(x.ConnectionType, uiControl.Service, StringComparison.OrdinalIgnoreCase) || string.Equals(x.ConnectionType, uiControl.Characteristic, StringComparison.OrdinalIgnoreCase));
						if (menu == null) {
							menu = new Bluetooth40ContextSubMenu();
							result.Add(menu);
						}

						if (!string.IsNullOrEmpty(uiControl.Service)) {
							menu.ConnectionType = uiControl.Service;
							menu.ServiceId = uiControl.ParameterId;
						} else if (!string.IsNullOrEmpty(uiControl.Characteristic)) {
							menu.ConnectionType = uiControl.Characteristic;
							menu.CharacteristicId = uiControl.ParameterId;
						}
					}
				}

				if (uiControl.NestedControls.Count > 0) {
					foreach (Bluetooth40ContextSubMenu item in UpdateContextSubMenu(bluetooth40ContextMenu, uiControl.NestedControls)) {
						// Merges nested results by name, and a new name is appended. An existing
						// entry that holds a service id takes the nested characteristic id, and
						// one that holds a characteristic id takes the nested service id;
						// otherwise the nested entry is discarded.
						Bluetooth40ContextSubMenu subMenu = result.FirstOrDefault(x => string.Equals(x.ConnectionType, item.ConnectionType, StringComparison.OrdinalIgnoreCase));
						if (subMenu == null) {
							result.Add(item);
						} else if (subMenu.ServiceId > 0 && item.CharacteristicId > 0) {
							subMenu.CharacteristicId = item.CharacteristicId;
						} else if (subMenu.CharacteristicId > 0 && item.ServiceId > 0) {
							subMenu.ServiceId = item.ServiceId;
						}
					}
				}
			}

			return result;
		}

		#region Copy values to connection

		public RelayCommand<Bluetooth40ContextSubMenu> CopyValuesToConnectionCommand { get; set; }

		private void OnCopyValuesToConnectionCommand(Bluetooth40ContextSubMenu sub) {
			// Finds the owning connection by reference, so the submenu must come from the current
			// ContextMenu; a stale one is ignored, and so is a copy before a device, its service and
			// a characteristic are all selected.
			Bluetooth40ContextMenu menu = ContextMenu.FirstOrDefault(x => x.SubMenus.Contains(sub));
			if (menu == null || Model.SelectedFoundBleDevice?.SelectedBleService?.SelectedBleCharacteristic == null) {
				return;
			}

			// Each target control is found by its parameter id, and a missing control is skipped
			// so the other controls still receive their values.
			ControlBase addressControl = Model.Controls.FindControl(menu.AddressId);
			addressControl?.UpdateValue(Model.SelectedFoundBleDevice.Address);

			ControlBase serviceControl = Model.Controls.FindControl(sub.ServiceId);
			serviceControl?.UpdateValue(Model.SelectedFoundBleDevice.SelectedBleService.PrimaryService);

			ControlBase characteristicControl = Model.Controls.FindControl(sub.CharacteristicId);
			characteristicControl?.UpdateValue(Model.SelectedFoundBleDevice.SelectedBleService.SelectedBleCharacteristic.Characteristic);
		}

		#endregion

		#region On copy to clipboard

		public RelayCommand<string> CopyToClipboard { get; set; }

		private void OnCopyToClipboard(string item) {
			try {
				System.Windows.Clipboard.SetText(item);
			} catch (Exception) {
				// ignored
			}
		}

		#endregion

		#region Scan

		public AsyncCommand ScanAsyncCommand { get; private set; }

		private async Task OnScanAsyncCommand(CancellationToken cancellationToken) {
			_discovering = true;
			// The list is cleared before the call, so a failed query leaves it empty.
			Model.FoundBleDevices.Clear();
			try {
				Result<List<ResponseValue>> result = await _commandExecutor.DiscoverBleDevices(cancellationToken);
				if (result.IsFailure) {
					return;
				}

				// The response is a flat list of triples: address bytes, signal strength as text
				// converted to int, and name. Integer division drops an incomplete trailing group,
				// so 7 values give 2 devices.
				for (int i = 0; i < result.Value.Count / 3; i++) {
					Model.FoundBleDevices.Add(new FoundBleDevice((byte[])result.Value[i * 3].Value, (int)TypeConverter.Convert(typeof(int), result.Value[i * 3 + 1].Value.ToString()), result.Value[i * 3 + 2].Value.ToString()));
				}
			} finally {
				_discovering = false;
			}
		}

		#endregion

		#region Get services

		public AsyncCommand GetServicesAsyncCommand { get; private set; }

		private async Task OnGetServicesAsyncCommand(CancellationToken cancellationToken) {
			_discovering = true;
			// Cleared before the query, so a failed result leaves the selected device with no
			// services.
			Model.SelectedFoundBleDevice.BleServices.Clear();
			try {
				Result<List<ResponseValue>> result = await _commandExecutor.GetBleServices(Model.SelectedFoundBleDevice.AddressBytes, cancellationToken);
				if (result.IsFailure) {
					return;
				}

				BleService service = null;
				BleCharacteristic characteristic = null;
				// Values arrive as one flat stream. A primary service opens a new service, a
				// characteristic opens a new characteristic, and a property sets the open
				// characteristic's property. Each open item is added only when the next item of
				// its kind starts or the stream ends. For example, S1, C1, P, C2, S2, C3 gives S1
				// holding C1 (with property P) and C2, then S2 holding C3. Keys of any other type
				// are ignored.
				foreach (ResponseValue responseValue in result.Value) {
					switch ((BleDataType)responseValue.Key) {
						case BleDataType.PrimaryService:
							if (service != null) {
								if (characteristic != null) {
									service.Characteristics.Add(characteristic);
									characteristic = null;
								}
								Model.SelectedFoundBleDevice.BleServices.Add(service);
							}
							service = new BleService((byte[])responseValue.Value);
							break;
						case BleDataType.Characteristic:
							if (characteristic != null && service != null) {
								service.Characteristics.Add(characteristic);
							}
							characteristic = new BleCharacteristic((byte[])responseValue.Value);
							break;
						case BleDataType.Property:
							if (characteristic != null) {
								characteristic.Property = (byte)responseValue.Value;
							}
							break;
					}
				}

				// Adds the last open characteristic and service, because no later key would add
				// them.
				if (service != null) {
					if (characteristic != null) {
						service.Characteristics.Add(characteristic);
					}
					Model.SelectedFoundBleDevice.BleServices.Add(service);
				}
			} finally {
				_discovering = false;
			}
		}

		#endregion
	}
}

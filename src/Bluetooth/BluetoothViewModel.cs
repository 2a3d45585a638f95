/*
 * Runs classic Bluetooth discovery, pairing and removal of paired entries through the command
 * executor and mirrors the results into BluetoothModel. Each long operation sets _busy in a try
 * block and clears it in finally. The can-execute predicates read _busy, so only one operation
 * runs at a time, while a running scan can still be stopped. Scanning and pairing poll the device
 * state in loops. Device lists are merged by address, ignoring case.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Configuration.Generator;
using Configuration.Generator.Shared.XmlModels;
using NORBETRA.Configurator.Container;
using SerialPortWrapper;
using Jalterex.Functional;
using Jalterex.WPF.Base;
using Jalterex.Wpf.Localization;
using UI.Core;
using UI.Core.Communication;
using UI.Core.Communication.Events.Notification;
using UI.Core.Device;
using UI.Core.EventMessenger;
using UI.Core.Factory.Controls;
using UI.Core.Interfaces;
using Unity;

namespace NORBETRA.Configurator.Bluetooth
{
	public class BluetoothViewModel : ConfigurableViewModelAbstract<BluetoothConfiguration, BluetoothModel>
	{
		public BluetoothViewModel()
		{
			var currentDevice = ResourceLocator.Find<CurrentDevice>("CurrentDevice", false);
			_commandExecutor = ResourceLocator.Find<CommandExecutor>("CommandExecutor", false);
			// The panel is shown only when a device is connected over a COM connection; any other
			// connection type hides it.
			Model = new BluetoothModel
			{
				BluetoothControlVisible = (currentDevice.Connected) && (currentDevice.ConnectionType == ConnectionType.Com)
			};

			// Scan, pair and both clear commands are blocked while _busy is set. Stop-scan is
			// allowed only during a running scan, because it is the way out of the scan loop.
			ScanAsyncCommand = new AsyncCommand(OnScanAsyncCommand, () => !_busy);
			StopScanAsyncCommand = new AsyncCommand(OnStopScanAsyncCommand, () => _discovering && _busy);
			PairAsyncCommand = new AsyncCommand(OnPairAsyncCommand, () => !_busy);
			ClearAllPairedListAsyncCommand = new AsyncCommand(OnClearAllPairedListAsyncCommand, () => !_busy);
			ClearByAddressAsyncCommand = new AsyncCommand(OnClearByAddressAsyncCommand, () => !_busy);
			CopyToClipboard = new RelayCommand<string>(OnCopyToClipboard);
		}

		public Result CreateControls(BluetoothConfiguration configuration)
		{
			Model.Controls = Generators.GenerateControls(configuration.UiControls, _configurationProvider);
			return Result.Ok();
		}

		/// <summary>
		/// Clearing comes first because UpdatePairedList only adds missing addresses and never
		/// removes stale ones. The refresh runs without a cancellation token and isn't awaited
		/// here.
		/// </summary>
		public override void OnChangedInit()
		{
			Model.PairedDevices.Clear();
			Model.SelectedPairedDevice = null;
			UpdatePairedList(default(CancellationToken));
		}

		public sealed override BluetoothModel Model { get; set; }

		public RelayCommand<string> CopyToClipboard { get; set; }

		/// <summary>
		/// Copy errors are caught and discarded, so a failed copy shows no message.
		/// </summary>
		private void OnCopyToClipboard(string item)
		{
			try
			{
				System.Windows.Clipboard.SetText(item);
			}
			catch (Exception)
			{
			}
		}

		public AsyncCommand ScanAsyncCommand { get; private set; }

		private async Task OnScanAsyncCommand(CancellationToken cancellationToken)
		{
			// The found list starts empty because the merge below never removes entries, so
			// devices from an earlier scan would otherwise linger.
			Model.FoundDevices.Clear();
			Model.SelectedFoundDevice = null;
			_discovering = true;
			_busy = true;
			try
			{
				var result = await _commandExecutor.EnableDiscoverable(cancellationToken);
				if (result.IsFailure)
				{
					return;
				}
				var scanningResult = await _commandExecutor.StartScan(cancellationToken);
				if (scanningResult.IsFailure)
				{
					return;
				}
				// Once a second, merges the discovered list and asks whether the scan is still
				// running. The loop ends when the device reports it stopped, when a reply fails or
				// has another type, or when stop-scan clears _discovering.
				while (_discovering)
				{
					await UpdateFoundList(cancellationToken);
					var scanStateResult = await _commandExecutor.GetScanState(cancellationToken);
					if (scanStateResult.IsFailure)
					{
						return;
					}
					var scanState = scanStateResult.Value as BluetoothControlInfoScanState;
					if (scanState == null)
					{
						return;
					}
					if (!scanState.Running)
					{
						_discovering = false;
						return;
					}
					await TaskEx.Delay(1000, cancellationToken);
				}
			}
			finally
			{
				// Resetting both flags on every exit path, exceptions and cancellation included,
				// re-enables the other commands and disables stop-scan.
				_discovering = false;
				_busy = false;
			}
		}

		public AsyncCommand StopScanAsyncCommand { get; private set; }

		/// <summary>
		/// Does not touch _busy. It polls every 100 ms until the device reports the scan stopped,
		/// then clears _discovering so the scan loop exits on its next check.
		/// </summary>
		private async Task OnStopScanAsyncCommand(CancellationToken cancellationToken)
		{
			var stopScanningResult = await _commandExecutor.StopScan(cancellationToken);
			if (stopScanningResult.IsFailure)
			{
				return;
			}
			while (true)
			{
				var scanStateResult = await _commandExecutor.GetScanState(cancellationToken);
				if (scanStateResult.IsFailure)
				{
					return;
				}
				var scanState = scanStateResult.Value as BluetoothControlInfoScanState;
				if (scanState == null)
				{
					return;
				}
				if (!scanState.Running)
				{
					_discovering = false;
					break;
				}
				await TaskEx.Delay(100, cancellationToken);
			}
		}

		public AsyncCommand PairAsyncCommand { get; private set; }

		private async Task OnPairAsyncCommand(CancellationToken cancellationToken)
		{
			// Without a selected found device, a localized failure notification is sent and
			// nothing reaches the device.
			if (Model.SelectedFoundDevice == null)
			{
				Messenger.Instance.Send(MessageNotificationEventArgs.Failure(LanguageDictionary.Current.Translate("notification.cannot_pair",
					null, "Can not pair. Device not selected.")));
				return;
			}

			_busy = true;
			try
			{
				var startResult = await _commandExecutor.StartPairing(Model.SelectedFoundDevice.Address, cancellationToken);
				if (startResult.IsFailure)
				{
					return;
				}
				// Polls the pairing status every 100 ms until the device reports paired or
				// connected. A failed or unexpected reply, or a cancelled PIN, also ends the loop.
				while (true)
				{
					var stateResult = await _commandExecutor.GetPairingStatus(cancellationToken);
					if (stateResult.IsFailure)
					{
						return;
					}
					var state = stateResult.Value as BluetoothControlInfoPairingState;
					if (state == null)
					{
						return;
					}
					// At the PIN stage, a prompt is raised through the messenger, and the loop
					// waits in 100 ms steps for one of the two callbacks to clear wait. An empty
					// PIN counts as cancel, and cancel ends pairing.
					if (state.State == BluetoothPairingState.Bluetoothpair_Pin)
					{
						var wait = true;
						var pinEnterCanceled = false;
						Messenger.Instance.Send(CallbackNotificationEventArgs.Pin(Model.SelectedFoundDevice.Name, async s =>
						{
							if (!string.IsNullOrEmpty(s))
							{
								await _commandExecutor.EnterPin(s, cancellationToken);
							}
							else
							{
								pinEnterCanceled = true;
							}
							// wait is cleared only after EnterPin has finished, so the next status
							// poll starts after the PIN was sent.
							wait = false;
						}, () =>
						{
							pinEnterCanceled = true;
							wait = false;
						}));
						while (wait)
						{
							await TaskEx.Delay(100, cancellationToken);
						}

						if (pinEnterCanceled)
						{
							return;
						}
					}
					// Paired and connected both count as success, and the paired list is rebuilt
					// so that the new device appears.
					if (state.State == BluetoothPairingState.Bluetoothpair_Paired || state.State == BluetoothPairingState.Bluetoothpair_Connected)
					{
						Model.PairedDevices.Clear();
						Model.SelectedPairedDevice = null;
						await UpdatePairedList(cancellationToken);
						break;
					}
					await TaskEx.Delay(100, cancellationToken);
				}
			}
			finally
			{
				_busy = false;
			}
		}

		public AsyncCommand ClearAllPairedListAsyncCommand { get; private set; }

		private async Task OnClearAllPairedListAsyncCommand(CancellationToken cancellationToken)
		{
			_busy = true;
			try
			{
				// The local list is cleared only after the device confirms; on failure the model
				// is left unchanged.
				var clearPairedList = await _commandExecutor.ClearAllPairedList(cancellationToken);
				if (clearPairedList.IsFailure)
				{
					return;
				}
				Model.PairedDevices.Clear();
				Model.SelectedPairedDevice = null;
				await UpdatePairedList(cancellationToken);
			}
			finally
			{
				_busy = false;
			}
		}

		public AsyncCommand ClearByAddressAsyncCommand { get; private set; }

		private async Task OnClearByAddressAsyncCommand(CancellationToken cancellationToken)
		{
			if (Model.SelectedPairedDevice == null)
			{
				Messenger.Instance.Send(MessageNotificationEventArgs.Failure(LanguageDictionary.Current.Translate("notification.select_device",
					null, "Select device to remove")));
				return;
			}

			_busy = true;
			try
			{
				var result = await _commandExecutor.ClearPairedByAddress(Model.SelectedPairedDevice.Address, cancellationToken);
				if (result.IsFailure)
				{
					return;
				}
				Model.PairedDevices.Clear();
				Model.SelectedPairedDevice = null;
				await UpdatePairedList(cancellationToken);
			}
			finally
			{
				_busy = false;
			}
		}

		/// <summary>
		/// Adds each discovered address that is not already in FoundDevices, comparing without
		/// regard to case; known entries keep their old name. For example, with AA:01 listed, a
		/// reply of aa:01 and BB:02 adds only BB:02. A reply that isn't a device list is ignored.
		/// </summary>
		private async Task UpdateFoundList(CancellationToken cancellationToken)
		{
			await _commandExecutor.GetDiscoveredList(cancellationToken).OnSuccess(info =>
			{
				var devInfo = info as BluetoothControlInfoDevList;
				if (devInfo == null)
				{
					return;
				}
				foreach (var pair in devInfo.List)
				{
					var device = Model.FoundDevices.FirstOrDefault(x => string.Equals(x.Address, pair.Key, StringComparison.OrdinalIgnoreCase));
					if (device == null)
					{
						Model.FoundDevices.Add(new FoundDevice
						{
							Address = pair.Key,
							Name = pair.Value
						});
					}
				}
			});
		}

		/// <summary>
		/// Applies the same merge to PairedDevices; callers clear the list first to drop entries
		/// the device no longer reports.
		/// </summary>
		private async Task UpdatePairedList(CancellationToken cancellationToken)
		{
			await _commandExecutor.GetPairedList(cancellationToken).OnSuccess(info =>
			{
				var devInfo = info as BluetoothControlInfoDevList;
				if (devInfo == null)
				{
					return;
				}
				foreach (var pair in devInfo.List)
				{
					var device = Model.PairedDevices.FirstOrDefault(x => string.Equals(x.Address, pair.Key, StringComparison.OrdinalIgnoreCase));
					if (device == null)
					{
						Model.PairedDevices.Add(new PairedDevice
						{
							Address = pair.Key,
							Name = pair.Value
						});
					}
				}
			});
		}

		private readonly IConfigurationProvider _configurationProvider = DependencyFactory.Container.Resolve<IConfigurationProvider>();
		private readonly IBluetoothDiscoverable _commandExecutor;
		/// <summary>
		/// True while the scan loop should keep polling. It is cleared by the loop itself, by
		/// stop-scan and by the scan's finally block.
		/// </summary>
		private bool _discovering;
		private bool _busy;
	}
}

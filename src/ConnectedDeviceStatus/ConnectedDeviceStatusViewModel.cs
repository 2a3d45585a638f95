/*
 * Tracks the connected device's status and handles disconnect requests. InfiniteScan polls the
 * device every five seconds through the command executor, using the internal status query until
 * the device reports extended status support and the extended status group from then on; any
 * failed query sends a connection-lost notification and stops polling. A disconnect with unsaved
 * configuration changes first asks whether to save: yes stores and then disconnects, no
 * disconnects, cancel does nothing. Disconnecting resets the shared CurrentDevice state and clears
 * ScanRunning, which ends the polling loop at its next check.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SerialPortWrapper;
using Jalterex.Functional;
using Jalterex.Wpf.Localization;
using Jalterex.WPF.Base;
using UI.Core;
using UI.Core.Communication.Events.Notification;
using UI.Core.Conventions;
using UI.Core.Device;
using UI.Core.EventMessenger;
using UI.Core.Factory;

namespace NORBETRA.Configurator.ConnectedDeviceStatus
{
    public class ConnectedDeviceStatusViewModel : ViewModel
    {
        private readonly CurrentDevice _currentDevice;
        private readonly ICommunication _commandExecutor;
        /// <summary>
        /// Only ever set to true in this class, so once the extended status feature is seen, the
        /// internal status query is skipped on every later pass of any loop run by this instance.
        /// </summary>
        private bool _extendedStatusData;
        /// <summary>
        /// Bumped on each InfiniteScan start; a loop whose captured value no longer matches stops
        /// at its next check.
        /// </summary>
        private int _scanGeneration;

        public AsyncCommand DisconnectAsyncCommand { get; private set; }
        /// <summary>
        /// Checked once per pass, so clearing it ends a loop only after that loop's current query
        /// or five-second pause.
        /// </summary>
        public bool ScanRunning { get; set; }


        private string _firmwareVersion;
        public string FirmwareVersion
        {
            get { return _firmwareVersion; }
            set { SetProperty(ref _firmwareVersion, value); }
        }

        public ConnectedDeviceStatusViewModel()
        {
            _currentDevice = ResourceLocator.Find<CurrentDevice>("CurrentDevice", false);
            _commandExecutor = ResourceLocator.Find<CommandExecutor>("CommandExecutor", false);

            DisconnectAsyncCommand = new AsyncCommand(OnDisconnectAsyncCommand);
        }

        private async Task OnDisconnectAsyncCommand(CancellationToken token)
        {
            if (_currentDevice.Connected)
            {
                // The prompt appears only when the device is connected and unsaved changes exist;
                // otherwise the disconnect goes ahead at once.
                if (PropertyVault.Default.ResolveChanges().Value.Any())
                {
                    var notificationQuestionString = LanguageDictionary.Current.Translate("notification.query_save_configuration", defaultValue: "Save configuration to device?");
                    var notificationHeaderQuestion = LanguageDictionary.Current.Translate("notification.configuration_changes", defaultValue: "Configuration changes");
                    Messenger.Instance.Send(CallbackNotificationEventArgs.SaveConfiguration(
                        notificationQuestionString,
                        notificationHeaderQuestion,
                        YesCallback,
                        NoCallback,
                        CancelCallBack));

                    // The disconnect is left to the chosen callback, so nothing after this runs
                    // while the question is open.
                    return;
                }
            }

            var viewModelLocator = ResourceLocator.Find<ViewModelLocator>("ViewModelLocator", false);

            if (viewModelLocator != null)
            {
                // This clears the flag on the instance held by the locator, which need not be this
                // one; DisconnectDevice clears this instance's flag too.
                viewModelLocator.ConnectedDeviceStatusViewModel.ScanRunning = false;
            }

            DisconnectDevice();
        }

        /// <summary>
        /// Cancel leaves the device state and any running scan untouched.
        /// </summary>
        private void CancelCallBack()
        {
        }

        private void NoCallback()
        {
            DisconnectDevice();
        }

        private async void YesCallback(string obj)
        {
            // The store is awaited, so the configuration is written before the device state is
            // reset below.
            await ResourceLocator.Find<ViewModelLocator>("ViewModelLocator", false).CommandViewModel.OnStoreConfigurationAsyncCommand(CancellationToken.None);
            DisconnectDevice();
        }

        private void DisconnectDevice()
        {
            // A disconnect here only resets the shared device state; no link call is made in this
            // method.
            _currentDevice.ConfigurationType = ConfigurationType.NotSet;
            _currentDevice.AreParametersLoaded = false;

            ScanRunning = false;
        }

        public async Task InfiniteScan(CancellationToken cancellationToken)
        {
            ScanRunning = true;
            // A later start takes over from this loop, so one loop polls at a time.
            int generation = ++_scanGeneration;
            while (!cancellationToken.IsCancellationRequested)
            {
                if (!ScanRunning || generation != _scanGeneration)
                {
                    break;
                }

                if (!_extendedStatusData)
                {
                    var result = await _commandExecutor.OnGetInternalStatus(cancellationToken);

                    if (result.IsFailure)
                    {
                        Messenger.Instance.Send(MessageNotificationEventArgs.Failure(LanguageDictionary.Current.Translate("status.connection_lost", defaultValue: "Lost connection with device")));
                        ScanRunning = false;
                        break;
                    }
                }

                // On the pass where the flag first appears, both queries run; from the next pass
                // only the extended group is read.
                if (_currentDevice.StatusProtocolFeatures.HasFlag(StatusProtocolFeatures.ExtendedStatusData))
                {
                    _extendedStatusData = true;
                    var result = await _commandExecutor.OnGetExtendedStatusGroup(ExtendedStatusDataGroups.All, cancellationToken);

                    if (result.IsFailure)
                    {
                        Messenger.Instance.Send(MessageNotificationEventArgs.Failure(LanguageDictionary.Current.Translate("status.connection_lost", defaultValue: "Lost connection with device")));
                        ScanRunning = false;
                        break;
                    }
                }

                // Cancellation during this pause makes the await throw, ending the method with an
                // exception instead of by the while condition; ConfigureAwait(false) lets later
                // passes resume off the calling thread.
                await Task.Delay(5000, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}

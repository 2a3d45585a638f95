using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NORBETRA.Configurator.Properties;
using Jalterex.WPF.Base;
using UI.Core;
using UI.Core.Communication.Events.Notification;
using UI.Core.Conventions;
using UI.Core.Device;
using UI.Core.Factory;
using Jalterex.Wpf.Localization;

namespace NORBETRA.Configurator.ConnectedDeviceStatus
{
  public class ConnectedDeviceStatusViewModel : ViewModel
  {
    private readonly CurrentDevice _currentDevice;
    private string _firmwareVersion;

    #region Properties

    public AsyncCommand DisconnectAsyncCommand { get; private set; }
    #endregion

    #region Constructor

    public ConnectedDeviceStatusViewModel()
    {
      _currentDevice = ResourceLocator.Find<CurrentDevice>("CurrentDevice");
      DisconnectAsyncCommand =
        new AsyncCommand(OnDisconnectAsyncCommand);
    }

    #endregion

    /// <summary>
    /// If the device is connected and has unsaved changes, the user is asked first and the
    /// disconnect happens in the Yes or No callback. Otherwise it disconnects at once.
    /// </summary>
    private async Task OnDisconnectAsyncCommand(CancellationToken token)
    {
      if (_currentDevice.Connected)
      {
        var changes = PropertyVault.Default.ResolveChanges().Value;
        if (changes.Any())
        {
          var question = LanguageDictionary.Current.Translate("notification.query_save_configuration", null, "Save configuration to device?");
                    var title = LanguageDictionary.Current.Translate("notification.configuration_changes", null, "Configuration changes");

                    EventMessenger.Messenger.Instance.Send(CallbackNotificationEventArgs.SaveConfiguration(question,
                        title, YesCallback, NoCallback, CancelCallBack));
          return;
        }
      }
      DisconectDevice();
    }

        #region Notification events

        /// <summary>
        /// Cancel leaves the device connected and the changes unsaved.
        /// </summary>
        private void CancelCallBack()
    {
    }

    private void NoCallback()
    {
      DisconectDevice();
    }

    /// <summary>
    /// async void because it is a notification callback; an exception thrown while storing is not
    /// observed by any caller.
    /// </summary>
    private async void YesCallback(string obj)
    {
      var viewModelLocator = ResourceLocator.Find<ViewModelLocator>("ViewModelLocator");
      // The store must finish before the disconnect, which clears the loaded-parameters state.
      await viewModelLocator.CommandViewModel.OnStoreConfigurationAsyncCommand(CancellationToken.None);
      DisconectDevice();
    }

    #endregion Notification events

    #region Private methods
    /// <summary>
    /// Disconnects only by resetting state: NotSet is the configuration type that brings back the
    /// not-set status template.
    /// </summary>
    private void DisconectDevice()
    {
      _currentDevice.ConfigurationType = ConfigurationType.NotSet;
      _currentDevice.AreParametersLoaded = false;
    }
    #endregion

    #region Properties

    public string FirmwareVersion
    {
      get => _firmwareVersion;
      set => SetProperty(ref _firmwareVersion, value, nameof(FirmwareVersion));
    }

    #endregion
  }
}

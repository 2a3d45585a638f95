using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using NORBETRA.Configurator.Branding;
using log4net;
using Jalterex.Functional;
using UI.Core.Communication.Events.Notification;
using Configuration.Generator;
using Configuration.Generator.Exceptions;
using NORBETRA.Configurator.Container;
using NORBETRA.Configurator.Startup;
using NORBETRA.Configurator.Utils;
using Jalterex.WPF.Base;
using Jalterex.WPF.Base.Extras;
using UI.Core;
using UI.Core.Device;
using UI.Core.EventMessenger;
using UI.Core.Factory;
using Jalterex.Wpf.Localization;
using UI.Core.Helpers.Extensions;
using Unity;

namespace NORBETRA.Configurator
{
    /// <summary>
    /// View model for the main window: loads the known configurations, opens a settings file passed
    /// at start, and asks whether to write unsaved changes before exiting.
    /// </summary>
    public class MainWindowViewModel : ViewModel
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IConfigurationProvider _configurationProvider;
        private readonly IOpenConfiguration _openConfiguration;
        private readonly IApplyBrand _applyBrand = DependencyFactory.Container.Resolve<IApplyBrand>();
        private readonly CurrentDevice _currentDevice = ResourceLocator.Find<CurrentDevice>("CurrentDevice", false);
        /// <summary>
        /// Three-part version, for example "1.2.3", with the revision number dropped.
        /// </summary>
        private readonly String _version = Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
        private bool _isEnabled;
        public RelayCommand OnLoadCommand { get; }
        public RelayCommand OnCloseCommand { get; }

        public MainWindowViewModel()
        {
            _isEnabled = true;
            OnLoadCommand = new RelayCommand(async () => await OnLoad());
            OnCloseCommand = new RelayCommand(async () => await OnClose());
            _openConfiguration = DependencyFactory.Container.Resolve<IOpenConfiguration>();
            try
            {
                _configurationProvider = DependencyFactory.Container.Resolve<IConfigurationProvider>();
                // If loading fails here, _configurationProvider stays assigned, but the catch
                // blocks only report the error. Construction still completes.
                _configurationProvider.InitializeExistingConfigurations();
            }
            catch (InvalidConfigurationException ex)
            {
                // The notification is sent from a background task after a short delay, so it is
                // not raised while the constructor is still running. The task is never awaited,
                // and any exception inside it is lost.
                var createInvalidConfigurationNotificationTask = Task<Task>.Factory.StartNew(async () =>
                {
                    Log.Error("Invalid configuration error.", ex);
                    if (ex.HasInvalidElement)
                    {
                        Log.Error($"Invalid element: {ex.InvalidElement}");
                    }
                    await TaskEx.Delay(500);
                    Messenger.Instance.Send(
                        MessageNotificationEventArgs.Failure(
                            LanguageDictionary.Current.Translate("notification.invalid_configuration", defaultString: "Invalid configuration error") +
                            ". " + ex.Message));
                });
            }
            catch (XmlException ex)
            {
                var createInvalidXmlNotificationTask = Task<Task>.Factory.StartNew(async () =>
                {
                    Log.Error("Invalid Xml error.", ex);
                    await TaskEx.Delay(500);
                    Messenger.Instance.Send(
                        MessageNotificationEventArgs.Failure(
                            LanguageDictionary.Current.Translate("notification.invalid_xml", defaultString: "Invalid xml error") +
                            ". " + ex.Message + ". " + ex.SourceUri));
                });
            }
            // The window is disabled while a file dialog is open and enabled again when the dialog
            // closes. Any other state leaves IsEnabled as it is.
            OpenFileDialogManager.OnStateChanged += OnStateChanged;
        }
        private void OnStateChanged(DialogState state)
        {
            switch (state)
            {
                case DialogState.Open:
                    IsEnabled = false;
                    break;
                case DialogState.Closed:
                    IsEnabled = true;
                    break;
                default:
                    IsEnabled = IsEnabled;
                    break;
            }
        }

        public void Reload()
        {
            _configurationProvider.InitializeExistingConfigurations();
        }

        private string BuildInformation
        {
            get
            {
                // Reads the build attribute from the assembly that calls the getter. If no
                // attribute is found, the result is empty, and Version is just the three-part
                // version followed by a trailing space.
                var info = Assembly.GetCallingAssembly()
                    .GetCustomAttributes(typeof(BuildInformation), false).Cast<BuildInformation>().FirstOrDefault();
                return info != null ? $"{info.Branch} {info.Revision}" : string.Empty;
            }
        }

        public string Version => $"{_version} {BuildInformation}";

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetProperty(ref _isEnabled, value); }
        }

        private Task OnLoad()
        {
            // Runs off the UI thread. The start-up path is cleared after the attempt, so a second
            // load does not open the same file again.
            return Task.Run(() =>
            {
                if (_applyBrand.ConfigurationFilePath != null)
                {
                    _openConfiguration.OpenConfigurationFile(_applyBrand.ConfigurationFilePath, _currentDevice);
                }
                _applyBrand.ConfigurationFilePath = null;
            });
        }

        private async Task OnClose()
        {
            // The save prompt is shown only when a device is connected and PropertyVault reports
            // pending changes. In every other case the application exits at once.
            if (_currentDevice.Connected)
            {
                if (PropertyVault.Default.ResolveChanges().Value.Any())
                {
                    var message = LanguageDictionary.Current.Translate("notification.query_save_configuration", defaultString: "Save configuration to device?");
                    var header = LanguageDictionary.Current.Translate("notification.configuration_changes", defaultString: "Configuration changes");
                    Messenger.Instance.Send(
                        CallbackNotificationEventArgs.SaveConfiguration(message, header,
                            YesCallback, NoCallback, CancelCallBack));
                    // Exit is left to the callbacks: Yes saves and then exits, No exits, and
                    // Cancel keeps the application running.
                    return;
                }
            }
            ExitApplication();
        }
        private void ExitApplication()
        {
            ResourceLocator.Find<CommandExecutor>("CommandExecutor", true).DisconnectAsyncCommand.Execute(this);
            // The disconnect command is started and then the process ends straight away, without
            // waiting for the disconnect to finish.
            Environment.Exit(0);
        }
        private void CancelCallBack() { }

        private void NoCallback()
        {
            ExitApplication();
        }

        /// <summary>
        /// async void, because it is passed as a callback. The application exits only after the
        /// store command has completed.
        /// </summary>
        private async void YesCallback(string obj)
        {
            await ResourceLocator.Find<ViewModelLocator>("ViewModelLocator", false).CommandViewModel.OnStoreConfigurationAsyncCommand(
                CancellationToken.None);
            ExitApplication();
        }

        /// <summary>
        /// Falls back to "Configurator" when the brand gives no title.
        /// </summary>
        public String BrandTitle => !string.IsNullOrEmpty(_applyBrand.BrandTitle) ?
            $"{_applyBrand.BrandTitle} {Version}" :
            $"Configurator {Version}";
    }
}

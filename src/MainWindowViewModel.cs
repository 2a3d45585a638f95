/*
 * Main-window view model that resolves its services from the container and loads the existing
 * configurations when it is built, reporting invalid-configuration or XML failures as delayed
 * failure notifications. The load command opens any configuration path set by branding and clears
 * that path. It then checks the device driver: with none installed it offers to install the
 * embedded MSI, otherwise, when a check is due, it compares the MSI's ProductVersion with the
 * stored version and offers an update. The close command asks to save when a device is connected
 * and changes are pending, and otherwise disconnects and exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Configuration.Generator;
using Configuration.Generator.Exceptions;
using NORBETRA.Configurator.Branding;
using NORBETRA.Configurator.Container;
using NORBETRA.Configurator.Services;
using NORBETRA.Configurator.Startup;
using NORBETRA.Configurator.Utils;
using log4net;
using Microsoft.Deployment.WindowsInstaller;
using Newtonsoft.Json;
using Jalterex.WPF.Base;
using Jalterex.Wpf.Localization;
using UI.Core;
using UI.Core.Communication.Events.Notification;
using UI.Core.Device;
using UI.Core.Factory;
using UI.Core.Helpers.Enums;
using UI.Core.EventMessenger;
using Unity;

namespace NORBETRA.Configurator
{
	public class MainWindowViewModel : ViewModel
	{
		private readonly IConfigurationProvider _configurationProvider;
		private readonly IOpenConfiguration _openConfiguration;
		private readonly IDriverService _driverService;
		/// <summary>
		/// Field initializers run before the constructor body, so branding and the current device
		/// are already set when the commands are created.
		/// </summary>
		private readonly IApplyBrand _applyBrand = DependencyFactory.Container.Resolve<IApplyBrand>();
		private readonly CurrentDevice _currentDevice = ResourceLocator.Find<CurrentDevice>("CurrentDevice");
		private readonly IAwaitableCallBackNotification _awaitableCallBackNotification;
		private readonly string _version = Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private bool _isEnabled;

		public RelayCommand OnLoadCommand { get; }
		public RelayCommand OnCloseCommand { get; }

		public MainWindowViewModel()
		{
			_isEnabled = true;
			OnLoadCommand = new RelayCommand(async () => { await OnLoad(); });
			OnCloseCommand = new RelayCommand(async () => { await OnClose(); });

			_openConfiguration = DependencyFactory.Container.Resolve<IOpenConfiguration>();
			_driverService = DependencyFactory.Container.Resolve<IDriverService>();
			_awaitableCallBackNotification = DependencyFactory.Container.Resolve<IAwaitableCallBackNotification>();

			// Only these two exception types are caught, and construction continues after either
			// one, so the window still opens.
			try
			{
				_configurationProvider = DependencyFactory.Container.Resolve<IConfigurationProvider>();
				_configurationProvider.InitializeExistingConfigurations(true, false);
			}
			catch (InvalidConfigurationException exception)
			{
				// The report runs on another thread and waits 500 ms before sending, so the
				// failure message is sent after the constructor has returned.
				Task.Factory.StartNew(async () =>
				{
					Log.Error("Invalid configuration error.", exception);

					if (exception.HasInvalidElement)
					{
						Log.Error("Invalid element: " + exception.InvalidElement);
					}

					await Task.Delay(500);

					Messenger.Instance.Send(MessageNotificationEventArgs.Failure("invalid_configuration", "Invalid configuration error", exception.Message));
				});
			}
			catch (System.Xml.XmlException exception)
			{
				Task.Factory.StartNew(async () =>
				{
					Log.Error("Invalid Xml error.", exception);

					await Task.Delay(500);

					Messenger.Instance.Send(MessageNotificationEventArgs.Failure("invalid_xml", "Invalid xml error", exception.SourceUri + ". " + exception.Message));
				});
			}

			// IsEnabled follows the shared open-file dialog through OnStateChanged.
			Jalterex.WPF.Base.Extras.OpenFileDialogManager.OnStateChanged += OnStateChanged;
		}

		private void OnStateChanged(Jalterex.WPF.Base.Extras.DialogState state)
		{
			// Any state other than Open or Closed leaves IsEnabled unchanged.
			switch (state)
			{
				case Jalterex.WPF.Base.Extras.DialogState.Open:
					{
						IsEnabled = false;
						break;
					}
				case Jalterex.WPF.Base.Extras.DialogState.Closed:
					{
						IsEnabled = true;
						break;
					}
			}
		}

		public void Reload()
		{
			// Repeats the constructor's initialization with the same arguments but outside a try,
			// so exceptions reach the caller.
			_configurationProvider.InitializeExistingConfigurations(true, false);
		}

		private string BuildInformation
		{
			get
			{
				// Reads the attribute from the assembly that calls this getter. Without one the
				// suffix is empty, so Version becomes "1.4.2 " with a trailing space. With Branch
				// "main" and Revision "512" it becomes "1.4.2 main 512".
				var buildInformation = Assembly.GetCallingAssembly().GetCustomAttributes(typeof(BuildInformation), false)
					.Cast<BuildInformation>().FirstOrDefault();

				return buildInformation != null ? buildInformation.Branch + " " + buildInformation.Revision : string.Empty;
			}
		}

		public string Version => _version + " " + BuildInformation;

		public bool IsEnabled
		{
			get { return _isEnabled; }
			set { SetProperty(ref _isEnabled, value); }
		}

		private Task OnLoad()
		{
			// Runs on a thread-pool thread. The driver check follows whether or not a file was
			// opened.
			return Task.Run(async () =>
			{
				if (_applyBrand.ConfigurationFilePath != null)
				{
					_openConfiguration.OpenConfigurationFile(_applyBrand.ConfigurationFilePath, _currentDevice);
				}
				// Clearing the path after use means a later load does not open the same file
				// again.
				_applyBrand.ConfigurationFilePath = null;
				await CheckDrivers();
			});
		}

		private async Task CheckDrivers()
		{
			// Each load runs exactly one of the install prompt or the update check.
			if (!_driverService.HasDriverInstalled())
			{
				await InitiateDriverInstallation();
			}
			else
			{
				await CheckDriverForUpdates();
			}
		}

		private async Task InitiateDriverInstallation()
		{
			var driverMessageHeader = LanguageDictionary.Current.Translate("notification.drivers", null, "Drivers");
			var driverMessage = new System.Text.StringBuilder();
			driverMessage.AppendLine(LanguageDictionary.Current.Translate("notification.driver_install", null, "Unable to find driver installation. Would you like to install?"));
			driverMessage.Append(LanguageDictionary.Current.Translate("notification.driver_note", null, "NOTE: This driver is necessary to connect to NORBETRA devices."));

			// Dispatcher.Invoke starts the prompt on the UI thread and hands back its task, which
			// is awaited here. Only a result with IsSuccess set goes on to install.
			if ((await Application.Current.Dispatcher.Invoke(() => _awaitableCallBackNotification.Start(NotificationType.YesNo, driverMessage.ToString(), driverMessageHeader, null))).IsSuccess)
			{
				// The MSI is exported only after the user agrees. The version is saved as soon as
				// the installer starts, without waiting for it to finish.
				Process.Start(new ProcessStartInfo(await ExportDriverFile()) { UseShellExecute = true });
				_driverService.SaveCurrentVersion();
			}
		}

		private async Task CheckDriverForUpdates()
		{
			// When no check is due, nothing is exported or compared.
			if (_driverService.ShouldCheckDriverVersion())
			{
				var driverPath = await ExportDriverFile();
				// System.Version compares component by component, so "2.10.0" ranks above "2.9.0",
				// unlike a string comparison.
				var msiDriverVersion = System.Version.Parse(GetMsiVersion(driverPath));
				var storedDriverVersion = _driverService.GetDriverVersion();

				if (msiDriverVersion > storedDriverVersion)
				{
					await InitiateDriverUpdate(driverPath);
				}
			}
		}

		public string GetMsiVersion(string filePath)
		{
			using (var msidb = new Database(filePath))
			{
				// Windows Installer SQL against the Property table, with ProductVersion filled
				// into the placeholder. The "as string" cast yields null for a non-string value.
				return msidb.ExecuteScalar("SELECT `Value` FROM `Property` WHERE `Property` = '{0}'", "ProductVersion") as string;
			}
		}

		private async Task InitiateDriverUpdate(string driverPath)
		{
			var driverMessageHeader = LanguageDictionary.Current.Translate("notification.drivers", null, "Drivers");
			var driverMessage = new System.Text.StringBuilder();
			driverMessage.AppendLine(LanguageDictionary.Current.Translate("notification.driver_update", null, "New driver version exists, would you like to install?"));
			driverMessage.Append(LanguageDictionary.Current.Translate("notification.driver_note", null, "NOTE: This driver is necessary to connect to NORBETRA devices."));

			if ((await Application.Current.Dispatcher.Invoke(() => _awaitableCallBackNotification.Start(NotificationType.YesNo, driverMessage.ToString(), driverMessageHeader, null))).IsSuccess)
			{
				// Reuses the path already exported by CheckDriverForUpdates, so the file is not
				// written twice.
				Process.Start(new ProcessStartInfo(driverPath) { UseShellExecute = true });
				_driverService.SaveCurrentVersion();
			}
		}

		private async Task<string> ExportDriverFile()
		{
			var currentAssembly = Assembly.GetExecutingAssembly();
			const string embeddedFileName = "NORBETRA.Configurator.Driver.JalterexCOMDriver.msi";
			// The MSI is written to a fixed folder under the user's application data and is not
			// removed afterwards.
			var tempFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ExampleVendor", "Driver");
			var filePath = Path.Combine(tempFolderPath, "ExampleVendorCOMDriver.msi");

			if (!Directory.Exists(tempFolderPath))
			{
				Directory.CreateDirectory(tempFolderPath);
			}

			using (Stream stream = currentAssembly.GetManifestResourceStream(embeddedFileName))
			using (FileStream file = File.Create(filePath))
			{
				// Rewinds the resource stream so the whole MSI is copied.
				stream.Seek(0, SeekOrigin.Begin);
				await stream.CopyToAsync(file);
				return filePath;
			}
		}

		private async Task OnClose()
		{
			// The save prompt appears only when both conditions hold; in every other case the
			// application exits at once.
			if (_currentDevice.Connected && PropertyVault.Default
					.ResolveChanges().Value.Any())
			{
				var savePromptMessage = LanguageDictionary.Current.Translate("notification.query_save_configuration", null, "Save configuration to device?");
				var saveMessageHeader = LanguageDictionary.Current.Translate("notification.configuration_changes", null, "Configuration changes");

				// Yes stores and then exits, No exits without storing, and Cancel does nothing, so
				// the application stays open.
				Messenger.Instance.Send(CallbackNotificationEventArgs.SaveConfiguration(savePromptMessage,
					saveMessageHeader, YesCallback, NoCallback, CancelCallBack));
			}
			else
			{
				ExitApplication();
			}
		}

		private void ExitApplication()
		{
			ResourceLocator.Find<CommandExecutor>("CommandExecutor", true).DisconnectAsyncCommand.Execute(this);
			// Exit code 0 ends the process right after the disconnect command is started.
			Environment.Exit(0);
		}

		private void CancelCallBack()
		{
		}

		private void NoCallback()
		{
			ExitApplication();
		}

		/// <summary>
		/// Declared async void to fit the callback signature. It waits for the store to finish
		/// before exiting.
		/// </summary>
		private async void YesCallback(string obj)
		{
			var locator = ResourceLocator.Find<ViewModelLocator>("ViewModelLocator");

			await locator.CommandViewModel.OnStoreConfigurationAsyncCommand(CancellationToken.None);
			ExitApplication();
		}

		/// <summary>
		/// Falls back to a generic title when the brand title is null or empty, for example
		/// "Configurator 1.4.2 main 512".
		/// </summary>
		public string BrandTitle => !string.IsNullOrEmpty(_applyBrand.BrandTitle) ? _applyBrand.BrandTitle + " " + Version : "Configurator " + Version;
	}
}

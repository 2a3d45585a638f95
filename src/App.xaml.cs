/*
 * Starts the application: the constructor hooks process-wide exception logging, configures log4net
 * from an embedded resource, adjusts the thread culture and logs versions; OnStartup resolves and
 * prepares the branding service, runs StartUp, binds the messenger to the UI dispatcher and calls
 * LogCleanup before the base startup.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows;
using DevExpress.Xpf.Core;
using NORBETRA.Configurator.Branding;
using NORBETRA.Configurator.Container;
using NORBETRA.Configurator.Logging;
using NORBETRA.Configurator.Startup;
using UI.Core.EventMessenger;
using Unity;
using log4net;
using log4net.Config;
using Settings = NORBETRA.Configurator.Properties.Settings;

namespace NORBETRA.Configurator
{
    public partial class App
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private IApplyBrand _applyBrand;
        private StartUp _startUp;

        public App()
        {
            AppDomain.CurrentDomain.FirstChanceException += FirstChanceException;
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

            ApplicationThemeHelper.UseLegacyDefaultTheme = true;

            ConfigureLog4Net();
            Log.InfoFormat("Current culture: {0}", Thread.CurrentThread.CurrentCulture);
            Log.InfoFormat("Current UI culture: {0}", Thread.CurrentThread.CurrentUICulture);
            // CultureInfo equality compares names, so only the neutral "en" culture is kept; any
            // other, including en-US, is replaced by the UI culture, which then also governs
            // formatting.
            if (!Thread.CurrentThread.CurrentCulture.Equals(CultureInfo.GetCultureInfo("en")))
            {
                Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture;
                Log.InfoFormat("Changing thread culture to: {0}", Thread.CurrentThread.CurrentCulture);
            }

            PrintVersionInfo();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            _applyBrand = DependencyFactory.Container.Resolve<IApplyBrand>();
            _applyBrand.Initialize();
            // An empty PresetsDir setting falls back to a Presets folder under the user's
            // Documents folder; otherwise the configured path is used as is.
            _applyBrand.PresetsSettingsPath = string.IsNullOrEmpty(Settings.Default.PresetsDir)
                ? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Presets")
                : Settings.Default.PresetsDir;

            _startUp = new StartUp(_applyBrand);
            _startUp.SetStartUp(e);

            Messenger.Initialize(Dispatcher);
            LogCleanup.Perform();
            base.OnStartup(e);
        }

        private void ConfigureLog4Net()
        {
            using var configStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("NORBETRA.Configurator.App.config");
            XmlConfigurator.Configure(configStream);
        }

        /// <summary>
        /// Logs every first-chance exception, caught or not, at Fatal level except those whose
        /// exact type is FileNotFoundException.
        /// </summary>
        private static void FirstChanceException(object sender, FirstChanceExceptionEventArgs e)
        {
            if (e.Exception.GetType() == typeof(System.IO.FileNotFoundException)) return;

            Log.Fatal("First chance", e.Exception);
        }

        /// <summary>
        /// A terminating exception is logged as Fatal and log4net gets up to 1000 ms to flush
        /// before shutdown; a non-terminating one is logged as Error with a 100 ms flush.
        /// </summary>
        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            PrintVersionInfo();
            if (e.IsTerminating)
            {
                Log.Fatal(e.ExceptionObject);
                LogManager.Flush(1000);
                LogManager.Shutdown();
            }
            else
            {
                Log.Error(e.ExceptionObject);
                LogManager.Flush(100);
            }
        }

        /// <summary>
        /// Catches its own failures so that the call from OnUnhandledException cannot throw a
        /// second exception from inside the handler.
        /// </summary>
        private static void PrintVersionInfo()
        {
            try
            {
                Log.InfoFormat("OS: {0} ({1})", Environment.OSVersion, Environment.Is64BitOperatingSystem ? "x64" : "x32");
                Log.InfoFormat("App: {0} ({1})", Assembly.GetExecutingAssembly().GetName().Version, Environment.Is64BitProcess ? "x64" : "x32");
            }
            catch (Exception ex)
            {
                Log.Error("Error ", ex);
            }
        }
    }
}

/*
 * Runs the configurator's startup pieces without a window: the console commands that set brand
 * paths, brand resource extraction, localisation and culture, opening configuration files onto the
 * offline current device, load-type defaults, output mapping, the built config file and log
 * cleanup. Several tests touch process-wide state: the device and executor TestDevice registers,
 * the Messenger singleton, Settings.Default and the UI culture. Tests that change the culture or
 * settings put them back in finally blocks. The assembly attribute in TestDevice turns off
 * parallel runs, so this shared state is never used by two tests at once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using log4net;
using log4net.Appender;
using log4net.Config;
using Jalterex.Wpf.Localization;
using ManyConsole;
using NORBETRA.Configurator.Branding;
using NORBETRA.Configurator.DeviceInternalStatuses.Douts;
using NORBETRA.Configurator.DeviceInternalStatuses.ResponseMappers;
using NORBETRA.Configurator.LoadSettings;
using NORBETRA.Configurator.Logging;
using NORBETRA.Configurator.Properties;
using NORBETRA.Configurator.Startup;
using NORBETRA.Configurator.Startup.Commands;
using SerialPortWrapper;
using UI.Core.Communication.Events.Notification;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Conventions;
using UI.Core.EventMessenger;
using Xunit;

namespace NORBETRA.Configurator.Tests
{
    public class StartupTests
    {
        /// <summary>
        /// Both commands are bound to the same ApplyBrand, and the command name in args decides
        /// which one ManyConsole runs. A test can then read back the properties the matched command
        /// wrote.
        /// </summary>
        private static void Dispatch(ApplyBrand brand, params string[] args) =>
            CommandDispatcher.DispatchCommand(new ConsoleCommand[] { new LoadBrandCommand(brand), new OpenCfgCommand(brand) }, args);

        [Fact]
        public void CommandLineLoadAndOpenSetTheBrandPaths()
        {
            var brand = new ApplyBrand();
            // The command name matches in upper case too. Its two options fill ConfigurationsPath
            // and LocalizationsPath, and the test expects LoadedFromAssembly to stay false when
            // the paths come from the command line.
            Dispatch(brand, "LOAD", "--config=/tmp/cfg", "--localization=/tmp/loc");
            Assert.Equal("/tmp/cfg", brand.ConfigurationsPath);
            Assert.Equal("/tmp/loc", brand.LocalizationsPath);
            Assert.False(brand.LoadedFromAssembly);

            // The same brand instance then takes the open command, whose --cfg option sets
            // ConfigurationFilePath.
            Dispatch(brand, "open", "--cfg=/tmp/a.cfg");
            Assert.Equal("/tmp/a.cfg", brand.ConfigurationFilePath);
        }

        [Fact]
        public void CommandLineRejectsUnknownCommandAndMissingRequiredOption()
        {
            var brand = new ApplyBrand();
            // An unrecognised command name throws rather than falling back to a default command.
            Assert.ThrowsAny<Exception>(() => Dispatch(brand, "nothing"));
            // --localization is required. With only --config the dispatcher throws, and the next
            // assertion checks that no path was written before the failure.
            Assert.ThrowsAny<Exception>(() => Dispatch(brand, "load", "--config=/tmp/cfg"));
            Assert.Null(brand.ConfigurationsPath);
        }

        [Fact]
        public void LoadCommandWithValidateDirReportsEachSpecValidOrInvalid()
        {
            // Builds a config root laid out as root/Family/Specs. It holds one spec that can't be
            // parsed (an unclosed tag) and one real spec copied from the brand assembly's embedded
            // resources.
            var dir = Directory.CreateTempSubdirectory().FullName;
            var specs = Directory.CreateDirectory(Path.Combine(dir, "Family", "Specs")).FullName;
            var broken = Path.Combine(specs, "broken.xml");
            File.WriteAllText(broken, "<Configuration");
            var good = Path.Combine(specs, "good.xml");
            using (var spec = Assembly.Load("Brand").GetManifestResourceStream("Brand.Configurations.NORBETRA9.Specs.NB920_base.xml"))
            using (var file = File.Create(good))
                spec.CopyTo(file);
            var report = Path.Combine(dir, "report");

            // --validatedir makes the load command write a report into that directory. The test
            // expects exactly one report file, with a line per spec that starts with OK or FAILED
            // and contains the spec's full path.
            Dispatch(new ApplyBrand(), "load", "--config=" + dir, "--localization=" + Path.Combine(dir, "texts"), "--validatedir=" + report);

            var lines = File.ReadAllLines(Directory.GetFiles(report).Single());
            Assert.Contains(lines, x => x.StartsWith("FAILED") && x.Contains(broken));
            Assert.Contains(lines, x => x.StartsWith("OK") && x.Contains(good));
        }

        [Fact]
        public void BrandFamiliesAndPresetsComeFromTheBrandAssembly()
        {
            // The presets go to a fresh temp directory, so the file count checked below holds only
            // what this extraction wrote.
            var brand = new ApplyBrand { PresetsSettingsPath = Directory.CreateTempSubdirectory().FullName };
            // With no command-line paths, families are read from the brand assembly. The test
            // expects a family with a non-empty Specs array among them.
            brand.SetConfigurationsSettings();
            Assert.Contains(brand.FamiliesSettings, f => f.FamilyName == "NORBETRA9" && f.Specs.Length > 0);

            // Every embedded resource whose name contains "Presets." is passed in, and
            // ExtractPresets is expected to write exactly one file per resource.
            var presets = Assembly.Load("Brand").GetManifestResourceNames().Where(x => x.Contains("Presets.")).ToList();
            brand.ExtractPresets(presets);
            Assert.Equal(presets.Count, Directory.GetFiles(brand.PresetsSettingsPath).Length);
        }

        [Fact]
        public void LocalisationDictionariesAreRegisteredFromTheBrandTextsAndTheSavedLanguageIsApplied()
        {
            var startUp = new StartUp(new ApplyBrand { PresetsSettingsPath = Directory.CreateTempSubdirectory().FullName });
            // LocalizationsPaths and SetCulture are private, so both are called through
            // reflection. The object the first returns is passed unchanged to the second.
            var paths = typeof(StartUp).GetMethod("LocalizationsPaths", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(startUp, null);
            // SetCulture is expected to change CurrentUICulture to the saved locale. The culture
            // is saved here and restored in finally, together with the default thread culture, so
            // later tests run under the original one.
            CultureInfo culture = CultureInfo.CurrentUICulture;
            // Locale is changed in memory only; Settings.Default.Reload in finally discards the
            // change.
            Settings.Default.Locale = "en-GB";
            try
            {
                typeof(StartUp).GetMethod("SetCulture", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(startUp, new[] { paths });
                Assert.Equal("en-GB", CultureInfo.CurrentUICulture.Name);
            }
            finally
            {
                Settings.Default.Reload();
                CultureInfo.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture = culture;
            }

            // This check runs after the culture is restored, so it relies on
            // LanguageDictionary.Current still holding the dictionary chosen during SetCulture.
            Assert.Equal("Device name", LanguageDictionary.Current.Translate("status.device_name"));
        }

        [Fact]
        public void TheLoadOnStartPanelOffersOnlyStoredLoadTypes()
        {
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            // The view is read from the source tree, found relative to this file's compile-time
            // path. The resource whose x:Key is LoadTypes is then located, and each of its child
            // elements must parse as a LoadType.
            var view = XDocument.Load(Path.Combine(Path.GetDirectoryName(SourceFile()), "..", "src", "FloatingComponents", "FloatingComponentView.xaml"));
            var offered = view.Descendants().Single(e => (string)e.Attribute(x + "Key") == "LoadTypes").Elements().Select(e => Enum.Parse<LoadType>(e.Value));
            // Exactly these three types, in this order, are expected; NotSet is not offered.
            Assert.Equal(new[] { LoadType.LoadDefaults, LoadType.LoadFromDevice, LoadType.LoadFromFile }, offered);
        }

        /// <summary>
        /// CallerFilePath supplies this source file's path at compile time. The XAML test therefore
        /// needs the source tree present where it runs.
        /// </summary>
        private static string SourceFile([CallerFilePath] string path = null) => path;

        [Fact]
        public void OpenConfigurationFileSelectsTheMatchingOfflineConfiguration()
        {
            // Plug(false) registers a fresh CurrentDevice and CommandExecutor but leaves the
            // simulated device unplugged, so the file is opened with no device behind it.
            TestDevice.Plug(false);
            var open = new OpenConfiguration(TestDevice.Provider);
            var dir = Directory.CreateTempSubdirectory().FullName;

            var cfg = Path.Combine(dir, "keyed.cfg");
            // The semicolon-separated Key:Value pairs give hardware version, version and spec id.
            // The test expects them to select an offline configuration whose key carries spec id
            // 2.
            File.WriteAllText(cfg, "HwVersion:NB920;Version:1.0.0;SpecId:2;");
            open.OpenConfigurationFile(cfg, TestDevice.CurrentDevice);
            Assert.Equal(ConfigurationType.Offline, TestDevice.CurrentDevice.ConfigurationType);
            Assert.Equal(2, TestDevice.Provider.ExistingConfigurationVersions.Single(x => x.Identity == CurrentIdentity()).Key.SpecId);

            // ".config" is read as XML, anything else as semicolon-separated pairs.
            var failures = new List<string>();
            // Failures arrive as Messenger notifications instead of exceptions. The list itself is
            // the subscriber token, used again to unsubscribe.
            Messenger.Instance.Subscribe<MessageNotificationEventArgs>(failures, m => failures.Add(m.Message));
            var xml = Path.Combine(dir, "a.config");
            File.WriteAllText(xml, "HwVersion:NB920;Version:1.0.0;SpecId:1;");
            // The same pair text under a .config name fails to parse and raises exactly one
            // notification; nothing is thrown.
            open.OpenConfigurationFile(xml, TestDevice.CurrentDevice);
            Assert.Single(failures);

            var unknownVersion = Path.Combine(dir, "b.cfg");
            File.WriteAllText(unknownVersion, "HwVersion:NB920;Version:9.9.9;SpecId:1;");
            // A version with no matching configuration also fails through a notification, and its
            // message contains the requested version.
            open.OpenConfigurationFile(unknownVersion, TestDevice.CurrentDevice);
            Assert.Contains("9.9.9", failures.Last());
            Messenger.Instance.UnSubscribe<MessageNotificationEventArgs>(failures);
        }

        [Fact]
        public async Task ASettingsFileOpenedOffTheUiThreadChangesTheModeOnIt()
        {
            TestDevice.Plug(false);
            var cfg = Path.Combine(Directory.CreateTempSubdirectory().FullName, "a.cfg");
            File.WriteAllText(cfg, "HwVersion:NB920;Version:1.0.0;SpecId:1;");
            var raisedOn = new List<Thread>();
            // Records the thread on which each property change of the device arrives.
            TestDevice.CurrentDevice.PropertyChanged += (s, e) => raisedOn.Add(Thread.CurrentThread);
            using var ui = new UiThread();
            // Messenger.Initialize runs on that thread. The assertions then expect property
            // changes made from a pool thread to be raised on it.
            ui.Send(_ => Messenger.Initialize(null), null);
            try
            {
                // As MainWindowViewModel.OnLoad opens the file given at start.
                await Task.Run(() => new OpenConfiguration(TestDevice.Provider).OpenConfigurationFile(cfg, TestDevice.CurrentDevice));
            }
            finally
            {
                // Initialize runs again off the UI thread in finally, even if opening throws, and
                // before the using statement ends the UI thread.
                await Task.Run(() => Messenger.Initialize(null));
            }

            Assert.Equal(ConfigurationType.Offline, TestDevice.CurrentDevice.ConfigurationType);
            // NotEmpty is needed because Assert.All passes on an empty list.
            Assert.NotEmpty(raisedOn);
            Assert.All(raisedOn, t => Assert.Same(ui.Thread, t));
        }

        /// <summary>A UI thread: runs what is sent to it, one at a time.</summary>
        private sealed class UiThread : SynchronizationContext, IDisposable
        {
            /// <summary>
            /// Work queued for the thread. Dispose completes adding, which ends the consuming loop
            /// after the queued items have run, and the thread then exits.
            /// </summary>
            private readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();

            public UiThread()
            {
                Thread = new Thread(() =>
                {
                    // The context installs itself on its own thread, so code running there that
                    // reads SynchronizationContext.Current gets this object.
                    SetSynchronizationContext(this);
                    foreach (Action action in _work.GetConsumingEnumerable())
                    {
                        action();
                    }
                });
                Thread.Start();
            }

            public Thread Thread { get; }

            /// <summary>
            /// Blocks the caller until the callback has run on the thread. Any exception is then
            /// rethrown on the caller with its original stack trace.
            /// </summary>
            public override void Send(SendOrPostCallback callback, object state)
            {
                using var done = new ManualResetEventSlim();
                ExceptionDispatchInfo error = null;
                _work.Add(() =>
                {
                    // The exception is captured rather than thrown so that done is still set.
                    // Otherwise the caller would wait forever and the loop would stop running
                    // work.
                    try { callback(state); } catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    done.Set();
                });
                done.Wait();
                error?.Throw();
            }

            public void Dispose() => _work.CompleteAdding();
        }

        /// <summary>
        /// Returns the identity of the single existing configuration version whose Key is not null.
        /// Single throws if none or more than one has a key.
        /// </summary>
        private static Guid CurrentIdentity() =>
            TestDevice.Provider.ExistingConfigurationVersions.Single(x => x.Key != null).Identity;

        [Fact]
        public void LoadTypeDefaultsToReadingTheDevice()
        {
            // An unknown version, hardware and spec id give NotSet.
            Assert.Equal(LoadType.NotSet, SettingsHelper.GetLoadType("0.0.1", "NONE", 7));
            // A spec id no other test connects with, so its settings are not registered yet.
            SettingsHelper.InitializeLoadSettings("1.0.0", "NB920", 3);
            // Right after initialisation, the load type is LoadFromDevice.
            Assert.Equal(LoadType.LoadFromDevice, SettingsHelper.GetLoadType("1.0.0", "NB920", 3));
        }

        [Fact]
        public void OutputsAreMappedFromKey791OrKey783()
        {
            var mapper = new DoutsMapper();
            var response = new List<ResponseValue>
            {
                new ResponseValue(791u, new StatusData(null, new byte[] { 0b0000_0100, 0b0000_0101 })),
                new ResponseValue(783u, new StatusData("3100")),
            };

            // Both keys are in one response, and the flag passed to Map decides which one the
            // outputs come from. With true the test expects two outputs, ids 0 and 2, OFF then ON.
            var dynamicDouts = mapper.Map(response, true);
            Assert.Equal(new[] { 0, 2 }, dynamicDouts.Select(x => x.Id));
            Assert.Equal(new[] { DoutState.OFF, DoutState.ON }, dynamicDouts.Select(x => x.State));

            var defaultDouts = mapper.Map(response, false);
            // With false it expects three outputs: ON, OFF, OFF.
            Assert.Equal(new[] { DoutState.ON, DoutState.OFF, DoutState.OFF }, defaultDouts.Select(x => x.State));

            // A key 783 value of a single character maps to no outputs.
            Assert.Empty(mapper.Map(new List<ResponseValue> { new ResponseValue(783u, new StatusData("3")) }, false));
        }

        [Fact]
        public void TheBuiltConfigFileOpensAsTheSettingsReadIt()
        {
            // Opens the .config file built next to the program assembly. It must contain a log4net
            // section and no user-settings section for the program's Settings class.
            var map = new ExeConfigurationFileMap { ExeConfigFilename = typeof(LogCleanup).Assembly.Location + ".config" };
            var config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            Assert.NotNull(config.GetSection("log4net"));
            Assert.Null(config.GetSection("userSettings/NORBETRA.Configurator.Properties.Settings"));
        }

        [Fact]
        public void LogCleanupKeepsTheNewest25Files()
        {
            // log4net is configured from the App.config embedded in the program assembly. The log
            // folder is taken from the file appender named LogFileAppender.
            XmlConfigurator.Configure(typeof(LogCleanup).Assembly.GetManifestResourceStream("NORBETRA.Configurator.App.config"));
            var appender = LogManager.GetRepository().GetAppenders().OfType<FileAppender>().Single(x => x.Name == "LogFileAppender");
            var logs = new FileInfo(appender.File).Directory;
            // Thirty empty logs are added beside the current log file, created one to thirty days
            // back (i = 0 gives −1 day, i = 29 gives −30).
            for (var i = 0; i < 30; i++)
            {
                var file = Path.Combine(logs.FullName, $"old{i}.log");
                File.WriteAllText(file, "");
                File.SetCreationTime(file, DateTime.Now.AddDays(-1 - i));
            }

            LogCleanup.Perform();

            // The folder must end with 25 files, the appender's current file among them. If it
            // held only that file and the thirty added, the newest 25 are the current file plus
            // old0 to old23. The six created 25 to 30 days back are deleted.
            Assert.Equal(25, logs.GetFiles().Length);
            Assert.True(File.Exists(appender.File));
        }
    }
}

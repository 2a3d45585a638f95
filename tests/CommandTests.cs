/*
 * Runs the command bar, the firmware and reboot screens, the floating panels, the bottom menu and
 * the notification overlay against a simulated device. CommandTests subscribes in its constructor
 * to record every message and prompt header, answers each prompt with the next value queued in
 * _answers, and unsubscribes in Dispose. Its connected tests go through Connect, which seeds
 * parameters 113, 114 and 1000 with device values and defaults that differ and rebuilds
 * PropertyVault.Default at the defaults. Because of that, a value of 114 shows where data came
 * from: 60 from defaults, 30 from the device, 45 from a file. NotificationTests creates a fresh
 * NotificationViewModel per test and drives it with Messenger events. Both classes share the
 * "Commands" collection, so their tests run one at a time over the shared Messenger and device.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.WPF.Base;
using NORBETRA.Configurator.Branding;
using NORBETRA.Configurator.Command;
using NORBETRA.Configurator.Container;
using NORBETRA.Configurator.Events;
using NORBETRA.Configurator.FirmwareUpdate;
using NORBETRA.Configurator.FloatingComponents;
using NORBETRA.Configurator.LoadSettings;
using NORBETRA.Configurator.MenuBottom;
using NORBETRA.Configurator.Notification;
using NORBETRA.Configurator.Reboot;
using NORBETRA.Configurator.Tooltip.CustomControl;
using UI.Core;
using UI.Core.Communication.Events;
using UI.Core.Communication.Events.FileDownload;
using UI.Core.Communication.Events.Notification;
using UI.Core.Device.Simulation;
using UI.Core.EventMessenger;
using UI.Core.Factory;
using UI.Core.Helpers.Enums;
using UI.Core.Localization;
using Unity;
using Xunit;

namespace NORBETRA.Configurator.Tests
{
    /// <summary>
    /// The command bar against a connected simulated NB920: messages are recorded and prompts are
    /// answered from a queue, through the Messenger, as the notification overlay would.
    /// </summary>
    [Collection("Commands")]
    public class CommandTests : IDisposable
    {
        private readonly List<MessageNotificationEventArgs> _messages = new List<MessageNotificationEventArgs>();
        private readonly List<string> _prompts = new List<string>();
        /// <summary>
        /// Holds one answer per expected prompt, queued before the command runs: true calls
        /// PositiveCallback, false calls NegativeCallback. A prompt arriving with the queue empty
        /// makes Dequeue throw inside the handler.
        /// </summary>
        private readonly Queue<bool> _answers = new Queue<bool>();

        public CommandTests()
        {
            // xUnit creates a new instance for every test, so each test starts with empty records.
            // this is the key Dispose unsubscribes with.
            Messenger.Instance.Subscribe<MessageNotificationEventArgs>(this, m => _messages.Add(m));
            Messenger.Instance.Subscribe<CallbackNotificationEventArgs>(this, p =>
            {
                // Only the header is kept, because the tests compare headers such as "Hardware
                // mismatch".
                _prompts.Add(p.Header);
                // Yes is answered with an empty string as the entered text.
                if (_answers.Dequeue()) p.PositiveCallback(string.Empty); else p.NegativeCallback();
            });
        }

        public void Dispose()
        {
            Messenger.Instance.UnSubscribe<MessageNotificationEventArgs>(this);
            Messenger.Instance.UnSubscribe<CallbackNotificationEventArgs>(this);
        }

        /// <summary>
        /// Throws when no message has been recorded yet.
        /// </summary>
        private string LastMessage => _messages.Last().Message;

        /// <summary>Plugs and connects a device as the wizard does, with the spec's parameters 113, 114 and the keyword in the property store.</summary>
        private static async Task<SimulatedDevice> Connect()
        {
            SimulatedDevice device = TestDevice.Plug();
            // Device values differ from the defaults below (1 against 0, 30 against 60), so a
            // value read from the device can be told apart from a reset to defaults.
            device.Parameters[113] = "1";
            device.Parameters[114] = "30";
            device.Parameters[1000] = string.Empty;
            device.DefaultParameters[113] = "0";
            device.DefaultParameters[114] = "60";
            await TestDevice.ConnectAsync();
            // The vault is cleared after connecting and rebuilt with the same three ids at the
            // default values, each with its type name. Each test therefore starts with 114 at 60
            // until something reads or loads.
            PropertyVault.Default.Clear();
            PropertyVault.Default.GenerateProperty(113, "Byte", "0");
            PropertyVault.Default.GenerateProperty(114, "UInt16", "60");
            PropertyVault.Default.GenerateProperty(1000, "String", string.Empty);
            return device;
        }

        /// <summary>The locator the store command asks for the shown page; only its CurrentViewModel is needed here.</summary>
        private static void ShowPage(ViewModel page)
        {
            // RegisterLocator's result is the locator the store command asks. Its CurrentViewModel
            // decides whether the save sees page errors.
            TestDevice.RegisterLocator().CurrentViewModel = page;
        }

        /// <summary>
        /// A page whose HasErrors simply follows Invalid, so a test can stage a page with or
        /// without validation errors.
        /// </summary>
        private sealed class Page : ViewModel
        {
            public bool Invalid { get; set; }

            public override bool HasErrors => Invalid;
        }

        private static string CfgFile(string hwVersion, string keyword)
        {
            // A unique temporary path, so tests never share a file.
            string path = Path.Combine(Path.GetTempPath(), $"cmd-{Guid.NewGuid():N}.cfg");
            // Header lines are followed by one "id:value;" line per parameter. CfgFile("NB999",
            // "4321") gives HwVersion:NB999, Version 1.0.0, SpecId 1, then 113:0, 114:45 and
            // 1000:4321.
            File.WriteAllText(path, $"HwVersion:{hwVersion};\nVersion:1.0.0;\nSpecId:1;\n113:0;\n114:45;\n1000:{keyword};\n");
            return path;
        }

        [Fact]
        public async Task ReadFromDeviceFillsStoreAndRaisesLoaded()
        {
            await Connect();
            var commands = new CommandViewModel();
            bool loaded = false;
            commands.OnReadConfigurationFromDevice += (s, e) => loaded = true;

            await commands.ReadConfigurationAsyncCommand.ExecuteAsync(null);

            Assert.True(loaded);
            Assert.True(TestDevice.CurrentDevice.AreParametersLoaded);
            // 30 is the device's value, replacing the vault's initial 60.
            Assert.Equal(30, Convert.ToInt32(PropertyVault.Default.Properties[114].GetValue()));
            // Right after a read from the device, no property counts as changed.
            Assert.Empty(PropertyVault.Default.ResolveChanges().Value);
            Assert.Equal(NotificationType.Success, _messages.Last().NotificationType);
        }

        [Fact]
        public async Task ReadFromDeviceFailsWhenKeywordNotGiven()
        {
            SimulatedDevice device = await Connect();
            // The device has a keyword and the session is not authorized, so reading is expected
            // to fail.
            device.Keyword = "secret";
            device.Authorized = false;

            await new CommandViewModel().ReadConfigurationAsyncCommand.ExecuteAsync(null);

            Assert.Equal(NotificationType.Failure, _messages.Last().NotificationType);
            // The vault keeps the default 60, so nothing from the device was applied.
            Assert.Equal(60, Convert.ToInt32(PropertyVault.Default.Properties[114].GetValue()));
        }

        [Fact]
        public async Task SaveToDeviceWritesChangesThenHasNothingToSave()
        {
            SimulatedDevice device = await Connect();
            // Like the README's device, it lists only some of its configuration's parameters.
            device.Parameters.Remove(113);
            var commands = new CommandViewModel();
            await commands.ReadConfigurationAsyncCommand.ExecuteAsync(null);
            // Store asks the locator for the shown page. A page without errors lets the save go
            // ahead.
            ShowPage(new Page());
            // 113 is changed although the device no longer lists it, and the assertions expect the
            // save to write it anyway.
            PropertyVault.Default.UpdateProperty(113, 2);
            PropertyVault.Default.UpdateProperty(114, 90);

            await commands.StoreConfigurationAsyncCommand.ExecuteAsync(null);

            Assert.Equal("2", device.Parameters[113]);
            Assert.Equal("90", device.Parameters[114]);
            // Saved changes no longer count as pending, which is why the second store reports
            // "Nothing to save".
            Assert.Empty(PropertyVault.Default.ResolveChanges().Value);

            await commands.StoreConfigurationAsyncCommand.ExecuteAsync(null);
            Assert.Equal("Nothing to save", LastMessage);
        }

        [Fact]
        public async Task SaveToDeviceRefusedWhilePageHasErrors()
        {
            SimulatedDevice device = await Connect();
            var commands = new CommandViewModel();
            await commands.ReadConfigurationAsyncCommand.ExecuteAsync(null);
            // A page with errors makes store refuse, so the device keeps its 30.
            ShowPage(new Page { Invalid = true });
            PropertyVault.Default.UpdateProperty(114, 90);

            await commands.StoreConfigurationAsyncCommand.ExecuteAsync(null);

            Assert.Equal("30", device.Parameters[114]);
            Assert.Equal("Invalid values are set", LastMessage);
        }

        [Fact]
        public async Task LoadFromFileAsksAboutHardwareAndSetsFileKeyword()
        {
            SimulatedDevice device = await Connect();
            var commands = new CommandViewModel();
            bool loaded = false;
            commands.OnReadConfigurationFromFile += (s, e) => loaded = true;
            // NB999 differs from the hardware of the simulated device, which is described as an
            // NB920. 4321 is a keyword for a device whose keyword parameter is empty.
            string path = CfgFile("NB999", "4321");

            // Other hardware, answered No: nothing is taken.
            _answers.Enqueue(false);
            // The internal load takes the path directly.
            await commands.OnReadConfigurationFromFileInternal(path, CancellationToken.None);
            Assert.False(loaded);
            Assert.Equal(60, Convert.ToInt32(PropertyVault.Default.Properties[114].GetValue()));

            // Answered Yes, then Yes to set the file's keyword on the device that has none.
            _answers.Enqueue(true);
            _answers.Enqueue(true);
            await commands.OnReadConfigurationFromFileInternal(path, CancellationToken.None);

            // "Hardware mismatch" is asked once per load, and "Keyword mismatch" only after the
            // second Yes.
            Assert.Equal(new[] { "Hardware mismatch", "Hardware mismatch", "Keyword mismatch" }, _prompts);
            Assert.Equal("4321", device.Keyword);
            Assert.True(loaded);
            Assert.Equal(45, Convert.ToInt32(PropertyVault.Default.Properties[114].GetValue()));
            // Values loaded from a file count as pending changes, unlike values read from the
            // device.
            Assert.Contains(114, PropertyVault.Default.ResolveChanges().Value.Keys);
        }

        [Fact]
        public async Task LoadFromFileAsksAboutNewerVersionAndRejectsMissingFile()
        {
            await Connect();
            var commands = new CommandViewModel();
            string path = CfgFile("NB920", string.Empty);
            // Raises the file's version from 1.0.0 to 1.5.0, so the load asks "Configuration
            // mismatch".
            File.WriteAllText(path, File.ReadAllText(path).Replace("Version:1.0.0", "Version:1.5.0"));

            _answers.Enqueue(false);
            await commands.OnReadConfigurationFromFileInternal(path, CancellationToken.None);
            Assert.Equal(new[] { "Configuration mismatch" }, _prompts);
            Assert.Equal(60, Convert.ToInt32(PropertyVault.Default.Properties[114].GetValue()));

            // A path that does not exist ends with the "File do not exist" message.
            await commands.OnReadConfigurationFromFileInternal(path + ".gone", CancellationToken.None);
            Assert.Equal("File do not exist", LastMessage);
        }

        [Fact]
        public async Task ResetToDefaultsRestoresDeviceAndRereads()
        {
            SimulatedDevice device = await Connect();
            var commands = new CommandViewModel();
            await commands.ReadConfigurationAsyncCommand.ExecuteAsync(null);

            // Answered No, so the device keeps its 30.
            _answers.Enqueue(false);
            await commands.ResetToDefaultAsyncCommand.ExecuteAsync(null);
            Assert.Equal("30", device.Parameters[114]);

            _answers.Enqueue(true);
            await commands.ResetToDefaultAsyncCommand.ExecuteAsync(null);

            // After Yes the device holds its default 60, and the vault is read again from the
            // device.
            Assert.Equal("60", device.Parameters[114]);
            Assert.Equal(60, Convert.ToInt32(PropertyVault.Default.Properties[114].GetValue()));
            Assert.Contains(_messages, m => m.Message == "Reset succeeded");
        }

        [Fact]
        public async Task FirmwareScreenFlashesFileOrRaisesFailure()
        {
            SimulatedDevice device = await Connect();
            // The version, 2.0.0, is expected to be taken from the file name and the image from
            // the file's bytes.
            string path = Path.Combine(Path.GetTempPath(), "2.0.0.e.XIM");
            File.WriteAllBytes(path, new byte[] { 1, 2, 3 });

            var update = new FirmwareUpdateViewModel(path);
            bool failed = false;
            update.Failure += (s, e) => failed = true;
            update.OnChangedInit();
            // The update continues after OnChangedInit returns, so the test polls Updating every
            // 20 ms, at most 100 times (about two seconds).
            for (int i = 0; i < 100 && update.Updating; i++) await Task.Delay(20);

            Assert.False(failed);
            Assert.Equal("2.0.0", device.FirmwareVersion);
            Assert.Equal(new byte[] { 1, 2, 3 }, device.FirmwareImage);

            // The device restarted on the new firmware, so the session is gone: a second update fails.
            var again = new FirmwareUpdateViewModel(path);
            again.Failure += (s, e) => failed = true;
            again.OnChangedInit();
            for (int i = 0; i < 100 && again.Updating; i++) await Task.Delay(20);
            Assert.True(failed);
        }

        [Fact]
        public async Task RebootAsksThenRebootScreenReconnects()
        {
            SimulatedDevice device = await Connect();
            var commands = new CommandViewModel();
            var states = new List<DeviceRebootState>();
            commands.OnReboot += (s, e) => states.Add(e.State);

            // Answered No, so OnReboot is not raised.
            _answers.Enqueue(false);
            await commands.RebootDeviceAsyncCommand.ExecuteAsync(null);
            Assert.Empty(states);

            _answers.Enqueue(true);
            await commands.RebootDeviceAsyncCommand.ExecuteAsync(null);
            // The command only raises Starting. The reboot screen then takes over.
            Assert.Equal(new[] { DeviceRebootState.Starting }, states);

            var reboot = new RebootViewModel();
            var done = new TaskCompletionSource<DeviceRebootState>();
            reboot.OnReboot += (s, e) => done.TrySetResult(e.State);
            // The screen disconnects the device as soon as it starts, and later reports Completed
            // once the device is connected again.
            reboot.OnChangedInit();
            Assert.False(device.Connected);

            // WaitAsync fails the test after 30 seconds instead of waiting forever for Completed.
            Assert.Equal(DeviceRebootState.Completed, await done.Task.WaitAsync(TimeSpan.FromSeconds(30)));
            Assert.True(device.Connected);
        }

        [Fact]
        public async Task LoadOnStartSettingDecidesOnlineAndOfflineLoad()
        {
            SimulatedDevice device = await Connect();
            var commands = new CommandViewModel();
            // The panels view model is subscribed from construction, so the event sent next opens
            // the Settings panel.
            var panels = new FloatingComponentViewModel();
            Messenger.Instance.Send(new FloatingViewChangeEvent(FloatingComponentType.Settings));
            Assert.Equal(FloatingComponentType.Settings, panels.CurrentComponent);

            // The panels' LoadType decides what LoadOnlineDefaultValues loads: LoadDefaults gives
            // 60, LoadFromDevice gives 30.
            panels.LoadType = LoadType.LoadDefaults;
            await commands.LoadOnlineDefaultValues();
            Assert.Equal("Default Parameters loaded", LastMessage);
            Assert.Equal(60, Convert.ToInt32(PropertyVault.Default.Properties[114].GetValue()));

            panels.LoadType = LoadType.LoadFromDevice;
            await commands.LoadOnlineDefaultValues();
            Assert.Equal(30, Convert.ToInt32(PropertyVault.Default.Properties[114].GetValue()));

            // Offline, with the file setting, the configuration opens with the file's values.
            device.Connected = false;
            // Both the simulation and the application's current device are set offline.
            TestDevice.CurrentDevice.Connected = false;
            panels.LoadFilePath = CfgFile("NB920", string.Empty);
            panels.LoadType = LoadType.LoadFromFile;
            await commands.LoadOfflineDefaultValues();
            Assert.Equal(45, Convert.ToInt32(PropertyVault.Default.Properties[114].GetValue()));

            panels.LoadType = LoadType.LoadFromDevice;
            panels.CloseCommand.Execute(null);
            Assert.Equal(FloatingComponentType.None, panels.CurrentComponent);
            // The panels view model subscribes with its type as key, so this unsubscribe keeps it
            // from reacting in later tests.
            Messenger.Instance.UnSubscribe<FloatingViewChangeEvent>(typeof(FloatingComponentViewModel));
        }

        [Fact]
        public void BottomMenuOpensPanelsAndClosesThemOnline()
        {
            TestDevice.Plug();
            var menu = new MenuBottomViewModel(DependencyFactory.Container.Resolve<IApplyBrand>());
            var panels = new FloatingComponentViewModel();

            // The panels open in response to the bottom menu's commands.
            menu.ShowLocalization.Execute(null);
            Assert.Equal(FloatingComponentType.Language, panels.CurrentComponent);
            menu.ShowInfo.Execute(null);
            Assert.Equal(FloatingComponentType.Info, panels.CurrentComponent);

            // Going online closes the open panel and swaps the bottom icons: settings shown,
            // language hidden.
            TestDevice.CurrentDevice.SetConfigurationTypeOnline();
            Assert.Equal(FloatingComponentType.None, panels.CurrentComponent);
            Assert.True(menu.ShowSettingsIcon);
            Assert.False(menu.ShowLanguageIcon);

            // The wizard's reconnects (after a firmware update or a reboot) set Online again: it is raised again.
            menu.ShowInfo.Execute(null);
            TestDevice.CurrentDevice.SetConfigurationTypeOnline();
            Assert.Equal(FloatingComponentType.None, panels.CurrentComponent);
            // Releases the panels' subscription, as in the test above.
            Messenger.Instance.UnSubscribe<FloatingViewChangeEvent>(typeof(FloatingComponentViewModel));
        }

        [Fact]
        public void CommandGroupsFollowMode()
        {
            TestDevice.Plug();
            var commands = new CommandViewModel();

            // Offline shows only the file commands and already counts the parameters as loaded.
            TestDevice.CurrentDevice.SetConfigurationTypeOffline();
            Assert.False(commands.CommandModel.ShowDeviceCommands);
            Assert.True(commands.CommandModel.ShowFileCommands);
            Assert.True(TestDevice.CurrentDevice.AreParametersLoaded);

            TestDevice.CurrentDevice.SetConfigurationTypeOnline();
            Assert.True(commands.CommandModel.ShowDeviceCommands);

            // With no configuration type, neither command group shows.
            TestDevice.CurrentDevice.SetConfigurationTypeNotSet();
            Assert.False(commands.CommandModel.ShowDeviceCommands);
            Assert.False(commands.CommandModel.ShowFileCommands);
        }
    }

    /// <summary>
    /// The notification overlay's prompts and running operations. Plain messages are not shown
    /// here: that branch also places map pins with a WPF template, which cannot load on Linux.
    /// </summary>
    [Collection("Commands")]
    public class NotificationTests : IDisposable
    {
        /// <summary>
        /// A field initializer, so each test gets a fresh overlay. Dispose releases the overlay's
        /// type key for all six event types it handles.
        /// </summary>
        private readonly NotificationViewModel _overlay = new NotificationViewModel();

        public void Dispose()
        {
            Type key = typeof(NotificationViewModel);
            Messenger.Instance.UnSubscribe<MessageNotificationEventArgs>(key);
            Messenger.Instance.UnSubscribe<CallbackNotificationEventArgs>(key);
            Messenger.Instance.UnSubscribe<CommandExecutionNotificationEventArgs>(key);
            Messenger.Instance.UnSubscribe<HideNotificationEventArgs>(key);
            Messenger.Instance.UnSubscribe<CaptureChunkEventArgs>(key);
            Messenger.Instance.UnSubscribe<ToolTipEventArgs>(key);
        }

        [Fact]
        public void F1OnATooltipShowsItsHelp()
        {
            // The en-US texts are loaded from the named resource. The tooltip for key tooltip.113
            // carries the HelpObject that F1 sends.
            var texts = new XmlLanguageDictionary(CultureInfo.GetCultureInfo("en-US"), "Brand.Localization.Texts.en-US.xml", true);

            Messenger.Instance.Send(new ToolTipEventArgs(texts.Translate<ToolTipObject>("tooltip.113", null, null).HelpObject));

            Assert.True(_overlay.NotificationModel.Visible);
            Assert.Equal(NotificationType.Info, _overlay.NotificationModel.NotificationType);
            Assert.Equal("Codec", _overlay.NotificationModel.Header);
            Assert.StartsWith("Codec 8 extended", _overlay.NotificationModel.InfoMessage);
        }

        [Fact]
        public async Task YesNoPromptIsAnsweredByOverlayButtons()
        {
            var prompts = new AwaitableCallBackNotification();

            // Start sends a YesNo prompt and returns a task that completes with the overlay's
            // answer: Yes gives success, No gives failure. Either answer hides the overlay.
            Task<Jalterex.Functional.Result> answer = prompts.Start(NotificationType.YesNo, "Reboot now?", "Reboot device");
            Assert.True(_overlay.NotificationModel.Visible);
            Assert.Equal("Reboot device", _overlay.NotificationModel.Header);
            _overlay.YesCommand.Execute(null);
            Assert.True((await answer).IsSuccess);
            Assert.False(_overlay.NotificationModel.Visible);

            answer = prompts.Start(NotificationType.YesNo, "Reboot now?", "Reboot device");
            _overlay.NoCommand.Execute(null);
            Assert.True((await answer).IsFailure);

            // Cancel only answers a save prompt.
            bool cancelled = false;
            // The third callback is the one the overlay's Cancel calls.
            Messenger.Instance.Send(CallbackNotificationEventArgs.SaveConfiguration("Save?", "Changes", s => { }, () => { }, () => cancelled = true));
            _overlay.CancelCommand.Execute(null);
            Assert.True(cancelled);
            Assert.False(_overlay.NotificationModel.Visible);
        }

        [Fact]
        public async Task RunningOperationShowsProgressAndCancels()
        {
            var gate = new TaskCompletionSource<bool>();
            // A command that runs until its token is cancelled: the registration cancels gate,
            // which ends the await.
            var capture = new AsyncCommand(async token =>
            {
                using (token.Register(() => gate.TrySetCanceled()))
                    await gate.Task;
            });
            // Started before the notification is sent, so the overlay holds a running command it
            // can cancel.
            capture.Execute(null);
            Messenger.Instance.Send(new CommandExecutionNotificationEventArgs(NotificationType.LogCapture, capture));
            Messenger.Instance.Send(new CaptureChunkEventArgs(3, 8));
            // 3 of 8 chunks is 0.375, shown as 37, so the percentage is cut off rather than
            // rounded.
            Assert.Equal(37, _overlay.NotificationModel.DumpCaptureChunkPercentage);

            _overlay.CancelLogCaptureCommand.Execute(null);
            // Cancellation ends the command asynchronously, so the test polls IsRunning for at
            // most about a second.
            for (int i = 0; i < 50 && capture.IsRunning; i++) await Task.Delay(20);
            Assert.False(capture.IsRunning);
            Assert.False(_overlay.NotificationModel.Visible);

            // Processing shows the overlay again, and HideNotificationEventArgs hides it.
            Messenger.Instance.Send(new CommandExecutionNotificationEventArgs(NotificationType.Processing, capture));
            Assert.True(_overlay.NotificationModel.Visible);
            Messenger.Instance.Send(new HideNotificationEventArgs());
            Assert.False(_overlay.NotificationModel.Visible);
        }
    }
}

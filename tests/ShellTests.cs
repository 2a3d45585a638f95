/*
 * Tests the shell: menu selection and reset, page switching through the locator's
 * CurrentViewModel, and the close and disconnect prompts. It also covers the connection watchdog
 * around a reboot and the I/O page actions that reach other pages through the locator. Prompts
 * arrive as CallbackNotificationEventArgs. The constructor's handler records each header in
 * `_prompts` and answers with the next action in `_answers`, so a test must queue one answer for
 * every prompt it expects before triggering it. Dequeue on an empty queue throws, so an unexpected
 * prompt fails the test. Dispose unsubscribes the handler and sets the locator registration to
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Configuration.Generator.Shared.XmlModels;
using Jalterex.WPF.Base;
using Jalterex.WPF.Base.Extras;
using NORBETRA.Configurator.Command;
using NORBETRA.Configurator.ConnectedDeviceStatus;
using NORBETRA.Configurator.Geofencing;
using NORBETRA.Configurator.IO;
using NORBETRA.Configurator.Menu;
using NORBETRA.Configurator.Reboot;
using UI.Core;
using UI.Core.Communication.Events;
using UI.Core.Communication.Events.Notification;
using UI.Core.Controls;
using UI.Core.Conventions;
using UI.Core.Device.Simulation;
using UI.Core.EventMessenger;
using UI.Core.Factory;
using UI.Core.Factory.DynamicProperties;
using Xunit;

namespace NORBETRA.Configurator.Tests
{
    /// <summary>
    /// The shell's logic: the menu, page changes, exit and disconnect prompts, and the I/O page's
    /// jobs that need the locator. The locator itself can't be built here (its wizard makes WPF
    /// collection views) nor can the menu generator run (it passes WPF Visibility values), so the
    /// locator is an uninitialized object given only the parts a test needs, and menu items are
    /// made the same way.
    /// </summary>
    public class ShellTests : IDisposable
    {
        /// <summary>
        /// Headers of all prompts shown during a test, in order.
        /// </summary>
        private readonly List<string> _prompts = new List<string>();
        /// <summary>
        /// Answers are used first in, first out; each one calls the positive, negative or cancel
        /// callback of a prompt.
        /// </summary>
        private readonly Queue<Action<CallbackNotificationEventArgs>> _answers = new Queue<Action<CallbackNotificationEventArgs>>();

        public ShellTests()
        {
            Messenger.Instance.Subscribe<CallbackNotificationEventArgs>(this, p =>
            {
                _prompts.Add(p.Header);
                _answers.Dequeue()(p);
            });
        }

        public void Dispose()
        {
            Messenger.Instance.UnSubscribe<CallbackNotificationEventArgs>(this);
            // Setting the registration to null keeps one test's locator, menu and pages from
            // reaching the next test.
            ResourceLocator.Register(nameof(ViewModelLocator), null);
        }

        /// <summary>
        /// A stub page that only counts how often the shell initializes and cleans it up.
        /// </summary>
        private sealed class Page : ViewModel
        {
            public int Inits;
            public int Cleanups;

            public override void OnChangedInit() => Inits++;

            public override void OnChangeCleanup() => Cleanups++;
        }

        private static MenuItem Item(ViewModel page, DependOn dependOn = DependOn.Configuration, bool visible = true)
        {
            // GetUninitializedObject skips the constructor, so every field starts at its default.
            // Only the page, the dependency and the two flags the tests rely on are set.
            var item = (MenuItem)RuntimeHelpers.GetUninitializedObject(typeof(MenuItem));
            TestDevice.Set(item, nameof(MenuItem.ViewModel), page);
            TestDevice.Set(item, nameof(MenuItem.DependOn), dependOn);
            item.IsVisible = visible;
            item.IsEnabled = true;
            return item;
        }

        /// <summary>
        /// Builds a menu from the given items and registers it with a fresh command view model. It
        /// returns the locator that was registered.
        /// </summary>
        private static ViewModelLocator Locator(params MenuItem[] generated)
        {
            var menu = new MenuViewModel();
            foreach (MenuItem item in generated)
            {
                menu.AddMenuItem(item);
            }
            return TestDevice.RegisterLocator((nameof(ViewModelLocator.MenuViewModel), menu), (nameof(ViewModelLocator.CommandViewModel), new CommandViewModel()));
        }

        /// <summary>Plugs and connects a device as the wizard does, with parameters 113 (codec), 114 and 45002 (CAN program) in the store.</summary>
        private static async Task<SimulatedDevice> Connect()
        {
            SimulatedDevice device = TestDevice.Plug();
            // The device store and the property vault get the same three parameters with the same
            // values. The vault is then committed, so a test's later UpdateProperty is its only
            // change.
            device.Parameters[113] = "0";
            device.Parameters[114] = "30";
            device.Parameters[45002] = "0";
            await TestDevice.ConnectAsync();
            TestDevice.CurrentDevice.SetConfigurationTypeOnline();
            PropertyVault.Default.Clear();
            PropertyVault.Default.GenerateProperty(113, "Byte", "0");
            PropertyVault.Default.GenerateProperty(114, "UInt16", "30");
            PropertyVault.Default.GenerateProperty(45002, "UInt16", "0");
            PropertyVault.Default.CommitAll();
            return device;
        }

        private static IoViewModel IoPage()
        {
            var page = new IoViewModel();
            // The I/O page is built from the configuration entry named "I/O"; creating its
            // controls must succeed.
            Assert.True(page.CreateControls(TestDevice.Provider.Provide().Value.IoConfigurations.First(x => x.Name == "I/O")).IsSuccess);
            return page;
        }

        [Fact]
        public void MenuSelectsItsFirstShownPageAgainEvenWhenUnchangedAndEmptiesOnReset()
        {
            Page status = new Page(), io = new Page();
            var menu = new MenuViewModel();
            // The first item is hidden, so the first visible item is the I/O page.
            menu.AddMenuItem(Item(status, DependOn.Device, visible: false));
            menu.AddMenuItem(Item(io));
            var raised = new List<MenuItem>();
            menu.SelectedMenuItemChanged += (s, a) => raised.Add(a.MenuItem);

            menu.SelectFirstVisibleItem();
            menu.SelectFirstVisibleItem();

            // Both calls raise the event even though the second changes nothing, and each time the
            // I/O page is selected.
            Assert.Equal(2, raised.Count);
            Assert.All(raised, x => Assert.Same(io, x.ViewModel));
            Assert.Same(io, menu.SelectedMenuItem.ViewModel);

            // Reset empties the menu, clears the selection and raises the event once more with
            // null.
            menu.ResetGeneratedMenu();
            Assert.Empty(menu.GeneratedMenuItems);
            Assert.Null(menu.SelectedMenuItem);
            Assert.Null(raised.Last());
        }

        [Fact]
        public void DeviceDependentPagesAreDisabledAndTheShownOneIsLeft()
        {
            Page status = new Page(), bluetooth40 = new Page(), io = new Page();
            var menu = new MenuViewModel();
            menu.AddMenuItem(Item(status, DependOn.Device));
            menu.AddMenuItem(Item(bluetooth40, DependOn.Device));
            menu.AddMenuItem(Item(io));
            menu.SelectFirstVisibleItem();

            // Only DependOn.Device items are disabled; the selected I/O page keeps its place.
            menu.DisableDeviceDependent();

            Assert.Equal(new[] { false, false, true }, menu.GeneratedMenuItems.Select(x => x.IsEnabled));
            Assert.Same(io, menu.SelectedMenuItem.ViewModel);
        }

        [Fact]
        public void ShowingAPageInitsItOnceAndCleansUpThePageLeft()
        {
            ViewModelLocator locator = Locator();
            Page status = new Page(), io = new Page();

            locator.CurrentViewModel = status;
            locator.CurrentViewModel = io;
            // Setting the current page again does not initialize it a second time. The page that
            // was left gets exactly one cleanup.
            locator.CurrentViewModel = io;

            Assert.Equal((1, 1), (status.Inits, status.Cleanups));
            Assert.Equal((1, 0), (io.Inits, io.Cleanups));
        }

        [Fact]
        public async Task ClosingWithUnsavedChangesAsksAndCancelStays()
        {
            await Connect();
            Locator();
            // Changes parameter 114 from 30 to 90, giving the vault one unsaved change.
            PropertyVault.Default.UpdateProperty(114, 90);
            var main = new MainWindowViewModel();
            _answers.Enqueue(p => p.CancelCallBack());

            // Closing asks once under "Configuration changes". Cancel keeps the device connected
            // and the change pending.
            main.OnCloseCommand.Execute(null);

            Assert.Equal("Configuration changes", _prompts.Single());
            Assert.True(TestDevice.CurrentDevice.Connected);
            Assert.NotEmpty(PropertyVault.Default.ResolveChanges().Value);
        }

        [Fact]
        public void WindowIsDisabledWhileAFileDialogIsOpen()
        {
            TestDevice.Plug();
            var main = new MainWindowViewModel();

            // The dialog state is static, and the window's IsEnabled follows it both ways.
            OpenFileDialogManager.SetState(DialogState.Open);
            Assert.False(main.IsEnabled);

            OpenFileDialogManager.SetState(DialogState.Closed);
            Assert.True(main.IsEnabled);
        }

        [Fact]
        public async Task DisconnectWithChangesStoresThemOnYesThenDisconnects()
        {
            SimulatedDevice device = await Connect();
            ViewModelLocator locator = Locator();
            locator.CurrentViewModel = new Page();
            PropertyVault.Default.UpdateProperty(114, 90);
            var status = new ConnectedDeviceStatusViewModel();

            // Cancel leaves the device connected with its changes.
            _answers.Enqueue(p => p.CancelCallBack());
            // The first prompt is cancelled, so the device stays online with its change.
            await status.DisconnectAsyncCommand.ExecuteAsync(null);
            Assert.Equal(ConfigurationType.Online, TestDevice.CurrentDevice.ConfigurationType);

            _answers.Enqueue(p => p.PositiveCallback(string.Empty));
            await status.DisconnectAsyncCommand.ExecuteAsync(null);
            // The disconnect can finish after the command returns, so the test waits up to 50 ×
            // 100 ms, which is 5 s, for the configuration type to reach NotSet.
            for (int i = 0; i < 50 && TestDevice.CurrentDevice.ConfigurationType != ConfigurationType.NotSet; i++)
            {
                await Task.Delay(100);
            }

            // Yes writes the pending value to the device before disconnecting. Two attempts gave
            // two prompts.
            Assert.Equal("90", device.Parameters[114]);
            Assert.Equal(ConfigurationType.NotSet, TestDevice.CurrentDevice.ConfigurationType);
            Assert.Equal(2, _prompts.Count);
        }

        [Fact]
        public async Task TheConnectionWatchdogPausesForARebootAndPollsAgainOnceItCompletes()
        {
            SimulatedDevice device = TestDevice.Plug();
            await TestDevice.ConnectAsync();
            var status = new ConnectedDeviceStatusViewModel();
            var reboot = new RebootViewModel();
            ViewModelLocator locator = TestDevice.RegisterLocator((nameof(ViewModelLocator.ConnectedDeviceStatusViewModel), status), (nameof(ViewModelLocator.RebootViewModel), reboot), (nameof(ViewModelLocator.MenuViewModel), new MenuViewModel()));
            // The reboot screen is shown already, so the test reboots the device itself.
            typeof(ViewModelLocator).GetField("_currentViewModel", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(locator, reboot);
            // Private locator fields are set directly, so the locator acts as if the reboot page
            // were shown for this device.
            typeof(ViewModelLocator).GetField("_currentDevice", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(locator, TestDevice.CurrentDevice);
            // The locator's private reboot handler is invoked directly with the Starting and
            // Completed states.
            MethodInfo rebootState = typeof(ViewModelLocator).GetMethod("Instance_OnRebootDevice", BindingFlags.Instance | BindingFlags.NonPublic);
            var failures = new List<string>();
            // The list itself is the subscription key, so this subscription is separate from
            // others and is removed by the same key.
            Messenger.Instance.Subscribe<MessageNotificationEventArgs>(failures, m => failures.Add(m.Message));
            try
            {
                Task scan = status.InfiniteScan(CancellationToken.None);
                rebootState.Invoke(locator, new object[] { null, new RebootEventArgs(DeviceRebootState.Starting) });
                device.Reboot();
                // While the device reboots, the scan has to end within 9 s without sending any
                // failure message.
                Assert.Same(scan, await Task.WhenAny(scan, Task.Delay(9000)));
                Assert.Empty(failures);

                // The device is reconnected before Completed is signalled. After that the
                // watchdog's scan must be running again.
                await TestDevice.Executor.OnConnectAsyncCommand(CancellationToken.None, false);
                rebootState.Invoke(locator, new object[] { null, new RebootEventArgs(DeviceRebootState.Completed) });
                Assert.True(status.ScanRunning);
            }
            finally
            {
                // Clearing ScanRunning in finally makes sure no scan is left running after the
                // test.
                status.ScanRunning = false;
                Messenger.Instance.UnSubscribe<MessageNotificationEventArgs>(failures);
            }
        }

        [Fact]
        public async Task CanProgramNumbersAreScannedAndTheChosenOneGoesToTheStore()
        {
            SimulatedDevice device = await Connect();
            // The simulated device offers two CAN program numbers for the scan to find.
            device.LvCanProgramNumbers.AddRange(new ushort[] { 101, 205 });
            Locator();
            IoViewModel page = IoPage();

            await page.ScanProgramNumberCommand.ExecuteAsync(null);
            Assert.Equal(new ushort[] { 101, 205 }, page.Model.CanProgramNumbers);

            // Choosing 205 writes it to parameter 45002 in the vault.
            await page.SetProgramNumberCommand.ExecuteAsync((ushort)205);
            Assert.Equal(205, Convert.ToInt32(PropertyVault.Default.Properties[45002].GetValue()));
        }

        [Fact]
        public async Task EnablingACodecExtendedItemOffersTheExtendedCodec()
        {
            await Connect();
            Locator();
            // The item with property ID 385 is one whose enabling triggers a codec prompt; one Yes
            // answer is queued for it.
            IoTrackItem beacon = IoPage().Model.IoTrackItems.First(x => x.Name.PropertyId == "385");
            _answers.Enqueue(p => p.PositiveCallback(string.Empty));

            beacon.ItemMouseUpCommand.Execute(beacon.States[1]);

            Assert.Single(_prompts);
            // Yes sets the codec parameter 113 from 0 to 1, and the chosen state is checked.
            Assert.Equal(1, Convert.ToInt32(PropertyVault.Default.Properties[113].GetValue()));
            Assert.True(beacon.States[1].IsChecked);
        }

        [Fact]
        public async Task DisablingAnItemAZoneDependsOnAsksFirst()
        {
            await Connect();
            // The geofencing page is put into the menu through Item, so the locator holds it while
            // the I/O item changes.
            var geofencing = new GeofencingViewModel();
            Assert.True(geofencing.CreateControls(TestDevice.Provider.Provide().Value.GeofencingConfigurations.First()).IsSuccess);
            Locator(Item(geofencing));
            IoTrackItem input = IoPage().Model.IoTrackItems.First(x => x.Name.PropertyId == "1");
            // Input 1 gets priority 1, and zone 1's first I/O dependency is set to 1, so the zone
            // depends on that input.
            input.Priority.Property.SetValue((byte)1);
            ((Int32DynamicProperty)geofencing.Model.Zones[1].IoDependencyControl.Items[0].IoProperty.Property).Value = 1;

            _answers.Enqueue(p => p.NegativeCallback());
            // No keeps the input's priority at 1.
            input.ItemMouseUpCommand.Execute(input.States[0]);
            Assert.Equal((byte)1, input.Priority.Property.GetValue());

            _answers.Enqueue(p => p.PositiveCallback(string.Empty));
            // Yes disables the input, setting its priority to 0. Each attempt asked once, so there
            // are two prompts.
            input.ItemMouseUpCommand.Execute(input.States[0]);
            Assert.Equal((byte)0, input.Priority.Property.GetValue());
            Assert.Equal(2, _prompts.Count);
        }
    }
}

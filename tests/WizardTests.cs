/*
 * Exercises the configurator's home wizard and its helpers against a simulated device: the ICCID
 * unlock prompt, the wizard's connect-time ICCID check, the catalogue text filter, the offline
 * list's connected marker, the connection watchdog scan and a debounced deferred action. The
 * wizard and its model are made with GetUninitializedObject, and their private fields and methods
 * are set and called through reflection, so only members that need no constructor can run. Prompts
 * are answered by a temporary Messenger subscriber that stands in for the notification overlay.
 * Tests that need a device plug one into the shared static TestDevice first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Configuration.Generator;
using Jalterex.Functional;
using NORBETRA.Configurator.ConfiguratorWizard;
using NORBETRA.Configurator.ConfiguratorWizard.Actions;
using NORBETRA.Configurator.ConnectedDeviceStatus;
using NORBETRA.Configurator.Utils;
using SerialPortWrapper;
using UI.Core.Communication.Events.Notification;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Conventions;
using UI.Core.Device;
using UI.Core.Device.Simulation;
using UI.Core.DiscoveringServices.Events;
using UI.Core.EventMessenger;
using UI.Core.Helpers.Enums;
using Xunit;

namespace NORBETRA.Configurator.Tests
{
    /// <summary>
    /// The home wizard. ConfiguratorWizardViewModel can't be built here (its model creates WPF
    /// collection views), so its methods that touch no WPF type run on a wizard made without its
    /// constructor; besides, the connection watchdog, the ICCID unlock helper the wizard calls and the
    /// catalogue filters' debounce.
    /// </summary>
    public class WizardTests
    {
        /// <summary>
        /// The code given to the simulated device and used as the correct answer; any other string,
        /// such as "1111", is refused.
        /// </summary>
        private const string ActivationCode = "4321";

        /// <summary>A plugged device locked to another SIM, with a session open as the wizard's connect leaves it.</summary>
        private static async Task<SimulatedDevice> ConnectIccidLockedDevice()
        {
            SimulatedDevice device = TestDevice.Plug();
            // Locked with a known code, so that AskToUnlock has a code to check the typed answer
            // against.
            device.IccidBindStatus = IccidBindStatus.Locked;
            device.IccidActivationCode = ActivationCode;
            await TestDevice.ConnectAsync();
            return device;
        }

        /// <summary>The wizard's model as far as it loads here (its constructor makes WPF collection views): its device and catalogue lists.</summary>
        private static ConfiguratorWizardModel Model()
        {
            // GetUninitializedObject skips the constructor and every field initializer, so each
            // collection the tested code reads must be assigned here or it stays null.
            var model = (ConfiguratorWizardModel)RuntimeHelpers.GetUninitializedObject(typeof(ConfiguratorWizardModel));
            model.ConnectedDevices = new ObservableCollection<ConnectedDevice>();
            // Both selected lists start empty; OnSetOfflineView fills
            // SelectedOfflineConfigurations, which the offline test indexes.
            foreach (string list in new[] { nameof(model.SelectedOfflineConfigurations), nameof(model.SelectedOfflineSpecIdConfigurations) })
                TestDevice.Set(model, list, new ObservableCollection<ExistingConfigurationVersion>());
            // One group, under the "NORBETRA920" name that OnSetOfflineView is later called with,
            // holding the provider's existing versions.
            TestDevice.Set(model, nameof(model.OfflineConfigurations), new ObservableCollection<OfflineConfigurationGroup>
            {
                new OfflineConfigurationGroup("NORBETRA920", string.Empty, TestDevice.Provider.ExistingConfigurationVersions)
            });
            return model;
        }

        /// <summary>The wizard, made without its constructor, on the plugged device: its current device, command executor, configuration provider and model.</summary>
        private static ConfiguratorWizardViewModel Wizard()
        {
            // Private fields are set by name, so if one is renamed GetField returns null and
            // SetValue fails at run time, not at compile time.
            var wizard = (ConfiguratorWizardViewModel)RuntimeHelpers.GetUninitializedObject(typeof(ConfiguratorWizardViewModel));
            wizard.ConfiguratorWizardModel = Model();
            foreach (var (field, value) in new (string, object)[] { ("_currentDevice", TestDevice.CurrentDevice), ("_commandExecutor", TestDevice.Executor), ("_configurationProvider", TestDevice.Provider) })
                typeof(ConfiguratorWizardViewModel).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(wizard, value);
            return wizard;
        }

        /// <summary>
        /// Invokes a non-public instance method by name; an exception thrown inside it arrives
        /// wrapped in TargetInvocationException, and an async method's Task comes back unawaited
        /// for the caller to await.
        /// </summary>
        private static object Call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);

        /// <summary>The wizard's ICCID check as its connect runs it (a refusal closes the session); true when the connect goes on.</summary>
        private static async Task<bool> ConnectCheck(ConfiguratorWizardViewModel wizard)
        {
            bool goesOn = false;
            // Task.FromResult of the assignment sets the flag as a side effect and hands back a
            // completed Task.
            Func<Task> success = () => Task.FromResult(goesOn = true);
            // On refusal the session is closed through the executor, which is what the later
            // Connected check observes.
            Func<Task> failure = () => TestDevice.Executor.OnDisconnectAsyncCommand(CancellationToken.None);
            // The arguments follow the private method's parameter order; awaiting the cast Task
            // lets either callback finish before goesOn is read.
            await (Task)Call(wizard, "AskToUnlockIccidIfNeeded", true, success, failure, CancellationToken.None);
            return goesOn;
        }

        /// <summary>Runs AskToUnlock, answering the activation-code prompt as the notification overlay would (null = cancel).</summary>
        private static Task<(Result<bool> Result, List<NotificationEventArgs> Notices)> AskToUnlock(string answer) =>
            Answering(answer, () => IccidBindingHelper.AskToUnlock(CancellationToken.None));

        private static async Task<(T Result, List<NotificationEventArgs> Notices)> Answering<T>(string answer, Func<Task<T>> run)
        {
            // A fresh object serves as the subscriber key, so UnSubscribe drops exactly this
            // handler and no other.
            var overlay = new object();
            var notices = new List<NotificationEventArgs>();
            Messenger.Instance.Subscribe<NotificationEventArgs>(overlay, notice =>
            {
                notices.Add(notice);
                // Only the activation-code prompt is answered; other notices, such as Processing
                // or Hide, are only recorded so tests can assert which appeared.
                if (notice is CallbackNotificationEventArgs prompt && prompt.NotificationType == NotificationType.IccidActivationCodeInput)
                {
                    // A null answer calls the negative callback, as the overlay's cancel would.
                    if (answer == null)
                        prompt.NegativeCallback();
                    else
                        prompt.PositiveCallback(answer);
                }
            });
            try
            {
                // Run is awaited inside try so the notices gathered during it are returned, and
                // the subscription is removed even when run throws.
                return (await run(), notices);
            }
            finally
            {
                Messenger.Instance.UnSubscribe<NotificationEventArgs>(overlay);
            }
        }

        [Fact]
        public async Task IccidLockedDeviceRefusesWrongCodeAndUnlocksWithRightOne()
        {
            SimulatedDevice device = await ConnectIccidLockedDevice();

            // A wrong code gives a failure, leaves the device locked and sends no Hide notice.
            var wrong = await AskToUnlock("1111");
            Assert.True(wrong.Result.IsFailure);
            Assert.Equal(IccidBindStatus.Locked, device.IccidBindStatus);
            Assert.DoesNotContain(wrong.Notices, n => n is HideNotificationEventArgs);

            // The right code gives success with true, moves the status to NotInitialized and sends
            // both a Processing and a Hide notice.
            var right = await AskToUnlock(ActivationCode);
            Assert.True(right.Result.IsSuccess);
            Assert.True(right.Result.Value);
            Assert.Equal(IccidBindStatus.NotInitialized, device.IccidBindStatus);
            Assert.Contains(right.Notices, n => n.NotificationType == NotificationType.Processing);
            Assert.Contains(right.Notices, n => n is HideNotificationEventArgs);
        }

        [Fact]
        public async Task WizardAsksIccidCodeOnlyWhileLockedAndRefusalClosesSession()
        {
            SimulatedDevice device = await ConnectIccidLockedDevice();
            var wizard = Wizard();
            // Status entry 784 is given the IccidBindingSupported flag; the checks below rely on
            // the wizard seeing that feature.
            device.Statuses[784] = new StatusData((ulong)StatusProtocolFeatures.IccidBindingSupported);

            // The code prompt cancelled: the session is closed, so a later unplug has no connection to report.
            Assert.False((await Answering(null, () => ConnectCheck(wizard))).Result);
            Assert.False(TestDevice.CurrentDevice.Connected);

            // With the right code typed at the prompt, the connect goes on.
            Assert.True((await Answering(ActivationCode, () => ConnectCheck(wizard))).Result);

            // Unlocked, and then bound to its SIM, the device reconnects with no code asked (a prompt here is cancelled).
            Assert.True((await Answering(null, () => ConnectCheck(wizard))).Result);
            // Binding with the code moves the device to Bind; the next check must still go on with
            // no prompt, since any prompt here is cancelled and would return false.
            await TestDevice.Executor.BindIccid(ActivationCode, CancellationToken.None);
            Assert.True((await Answering(null, () => ConnectCheck(wizard))).Result);
            Assert.Equal(IccidBindStatus.Bind, TestDevice.CurrentDevice.IccidBindStatus);
        }

        [Fact]
        public void CatalogueFilterCountsEachTermOnce()
        {
            ConfiguratorWizardModel model = Model();
            // Sets the private filter text directly, so no debounce applies, and returns the
            // titles the predicate accepts, in provider order.
            string[] Shown(string filter)
            {
                typeof(ConfiguratorWizardModel).GetField("_configurationsFilter", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(model, filter);
                return TestDevice.Provider.ExistingConfigurationVersions.Where(v => (bool)Call(model, "OnFilterSelectedConfigurations", v)).Select(v => v.Title).ToArray();
            }

            Assert.Equal(new[] { "NORBETRA920 1.0.0 Fleet" }, Shown("Fleet"));
            Assert.Equal(new[] { "NORBETRA920 1.0.0", "NORBETRA920 1.0.0 Fleet" }, Shown("1.0"));
            // Every term has to match: "NORBETRA920 1.0.0" lacks "Fleet" and is dropped, while
            // "NORBETRA920 1.0.0 Fleet" contains both "1.0" and "Fleet" and is kept.
            Assert.Equal(new[] { "NORBETRA920 1.0.0 Fleet" }, Shown("1.0 Fleet"));
        }

        [Fact]
        public async Task OfflineListMarksVersionOnlyWhileItsDeviceIsAttached()
        {
            TestDevice.Plug();
            var wizard = Wizard();
            ConfiguratorWizardModel model = wizard.ConfiguratorWizardModel;

            // The port arrival comes first so the wizard knows the device is attached before the
            // offline view is built.
            await (Task)Call(wizard, "HandlePortArrival", new PortChangedEventArgs(TestDevice.Port, ConnectionType.Com, PortState.Arrived));
            await wizard.OnSetOfflineView("NORBETRA920", CancellationToken.None);
            // Index 1 depends on the provider's version order; only that entry's flag is asserted.
            Assert.True(model.SelectedOfflineConfigurations[1].IsConnected);

            // After removal, no version in the provider's list may still carry IsConnected.
            await (Task)Call(wizard, "HandlePortRemoval", new PortChangedEventArgs(TestDevice.Port, ConnectionType.Com, PortState.Removed));
            await wizard.OnSetOfflineView("NORBETRA920", CancellationToken.None);
            Assert.DoesNotContain(TestDevice.Provider.ExistingConfigurationVersions, v => v.IsConnected);
        }

        [Fact]
        public async Task IccidUnlockCancelledByUserIsNoFailureAndLeavesDeviceLocked()
        {
            SimulatedDevice device = await ConnectIccidLockedDevice();

            // A null answer takes the negative callback, as a user cancel would.
            var cancelled = await AskToUnlock(null);

            // Cancel is a success with false, unlike a wrong code's failure; the device stays
            // locked and no Processing notice appears.
            Assert.True(cancelled.Result.IsSuccess);
            Assert.False(cancelled.Result.Value);
            Assert.Equal(IccidBindStatus.Locked, device.IccidBindStatus);
            Assert.DoesNotContain(cancelled.Notices, n => n.NotificationType == NotificationType.Processing);
        }

        [Fact]
        public async Task ConnectionScanRunsWhileSessionHoldsAndReportsLostConnection()
        {
            SimulatedDevice device = TestDevice.Plug();
            await TestDevice.ConnectAsync();
            var failures = new List<string>();
            // Only Failure message notices are collected, with the list itself as the subscriber
            // key.
            Messenger.Instance.Subscribe<NotificationEventArgs>(failures, n => { if (n is MessageNotificationEventArgs m && m.NotificationType == NotificationType.Failure) failures.Add(m.Message); });
            try
            {
                var status = new ConnectedDeviceStatusViewModel();
                // The scan is started but not awaited; 300 ms later it must still be running, with
                // no failure, while the session holds.
                Task scan = status.InfiniteScan(CancellationToken.None);
                await Task.Delay(300);
                Assert.False(scan.IsCompleted);
                Assert.True(status.ScanRunning);
                Assert.Empty(failures);

                // The next poll, 5 s on, finds the session gone.
                device.Reboot();
                // The scan must end within the 9000 ms ceiling; with a 5 s poll, one poll after
                // the reboot fits inside it.
                Assert.Same(scan, await Task.WhenAny(scan, Task.Delay(9000)));
                Assert.False(status.ScanRunning);
                // Exactly one failure message is sent, so the lost connection is reported once.
                Assert.Equal(new[] { "Lost connection with device" }, failures);
            }
            finally
            {
                Messenger.Instance.UnSubscribe<NotificationEventArgs>(failures);
            }
        }

        [Fact]
        public async Task DeferredActionRunsOnceAfterLastDefersDelay()
        {
            // First Defer at about 0 ms would run at about 600 ms; the second at about 300 ms
            // pushes the single run to about 900 ms.
            var delay = TimeSpan.FromMilliseconds(600);
            var clock = Stopwatch.StartNew();
            var runs = new List<TimeSpan>();
            var ran = new TaskCompletionSource<bool>();
            var action = DeferredAction.Create(() => { runs.Add(clock.Elapsed); ran.TrySetResult(true); });

            action.Defer(delay);
            await Task.Delay(300);
            TimeSpan lastDefer = clock.Elapsed;
            action.Defer(delay);

            // Waits for the run, or 5 s at most, then 800 ms more, so a second late run would
            // still be caught by Assert.Single.
            await Task.WhenAny(ran.Task, Task.Delay(5000));
            await Task.Delay(800);
            Assert.Single(runs);
            // A 30 ms slack allows for timer coarseness: the run may come no sooner than 570 ms
            // after the last Defer.
            Assert.True(runs[0] - lastDefer >= delay - TimeSpan.FromMilliseconds(30));
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using NORBETRA.Configurator.ConfiguratorWizard.Actions;
using NORBETRA.Configurator.ConnectedDeviceStatus;
using NORBETRA.Configurator.Utils;
using UI.Core.Communication.Events.Notification;
using UI.Core.Device.Simulation;
using UI.Core.EventMessenger;
using UI.Core.Helpers.Enums;
using Xunit;

namespace NORBETRA.Configurator.Tests
{
    /// <summary>
    /// The home wizard. ConfiguratorWizardViewModel can't be built here (its model creates WPF
    /// collection views), so these tests cover the connection watchdog, the ICCID unlock helper the
    /// wizard calls and the catalogue filters' debounce.
    /// </summary>
    public class WizardTests
    {
        private const string ActivationCode = "4321";

        /// <summary>A plugged device locked to another SIM, with a session open as the wizard's connect leaves it.</summary>
        private static async Task<SimulatedDevice> ConnectIccidLockedDevice()
        {
            SimulatedDevice device = TestDevice.Plug();
            device.IccidBindStatus = IccidBindStatus.Locked;
            device.IccidActivationCode = ActivationCode;
            await TestDevice.ConnectAsync();
            return device;
        }

        /// <summary>Runs AskToUnlock, answering the activation-code prompt as the notification overlay would (null = cancel).</summary>
        private static async Task<(Result<bool> Result, List<NotificationEventArgs> Notices)> AskToUnlock(string answer)
        {
            var overlay = new object();
            var notices = new List<NotificationEventArgs>();
            Messenger.Instance.Subscribe<NotificationEventArgs>(overlay, notice =>
            {
                notices.Add(notice);
                if (notice is CallbackNotificationEventArgs prompt && prompt.NotificationType == NotificationType.IccidActivationCodeInput)
                {
                    if (answer == null)
                        prompt.NegativeCallback();
                    else
                        prompt.PositiveCallback(answer);
                }
            });
            try
            {
                return (await IccidBindingHelper.AskToUnlock(CancellationToken.None), notices);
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

            var wrong = await AskToUnlock("1111");
            Assert.True(wrong.Result.IsFailure);
            Assert.Equal(IccidBindStatus.Locked, device.IccidBindStatus);
            Assert.DoesNotContain(wrong.Notices, n => n is HideNotificationEventArgs);

            var right = await AskToUnlock(ActivationCode);
            Assert.True(right.Result.IsSuccess);
            Assert.True(right.Result.Value);
            Assert.Equal(IccidBindStatus.Disabled, device.IccidBindStatus);
            Assert.Contains(right.Notices, n => n.NotificationType == NotificationType.Processing);
            Assert.Contains(right.Notices, n => n is HideNotificationEventArgs);
        }

        [Fact]
        public async Task IccidUnlockCancelledByUserIsNoFailureAndLeavesDeviceLocked()
        {
            SimulatedDevice device = await ConnectIccidLockedDevice();

            var cancelled = await AskToUnlock(null);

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
            Messenger.Instance.Subscribe<NotificationEventArgs>(failures, n => { if (n is MessageNotificationEventArgs m && m.NotificationType == NotificationType.Failure) failures.Add(m.Message); });
            try
            {
                var status = new ConnectedDeviceStatusViewModel();
                Task scan = status.InfiniteScan(CancellationToken.None);
                await Task.Delay(300);
                Assert.False(scan.IsCompleted);
                Assert.True(status.ScanRunning);
                Assert.Empty(failures);

                // The next poll, 5 s on, finds the session gone.
                device.Reboot();
                Assert.Same(scan, await Task.WhenAny(scan, Task.Delay(9000)));
                Assert.False(status.ScanRunning);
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
            var delay = TimeSpan.FromMilliseconds(600);
            var clock = Stopwatch.StartNew();
            var runs = new List<TimeSpan>();
            var ran = new TaskCompletionSource<bool>();
            var action = DeferredAction.Create(() => { runs.Add(clock.Elapsed); ran.TrySetResult(true); });

            action.Defer(delay);
            await Task.Delay(300);
            TimeSpan lastDefer = clock.Elapsed;
            action.Defer(delay);

            await Task.WhenAny(ran.Task, Task.Delay(5000));
            await Task.Delay(800);
            Assert.Single(runs);
            Assert.True(runs[0] - lastDefer >= delay - TimeSpan.FromMilliseconds(30));
        }
    }
}

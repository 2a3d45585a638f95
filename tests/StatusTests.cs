/*
 * Drives the Status page's maintenance and lock view models against a simulated device that
 * TestDevice connects. Each test checks both the effect on the device and the notices the
 * Messenger delivers. xUnit builds a new instance per test. The constructor subscribes to every
 * NotificationEventArgs, and Dispose unsubscribes and deletes the per-instance folder that capture
 * tests write into. Connect plugs and connects a fresh device and registers a minimal locator;
 * ConnectLock builds on Connect for the lock tests. Tests in the Device collection don't run in
 * parallel with each other, and TestDevice also turns off parallel runs for the whole assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using NORBETRA.Configurator.ConnectedDeviceStatus;
using NORBETRA.Configurator.Container;
using NORBETRA.Configurator.DeviceInternalStatuses;
using NORBETRA.Configurator.DeviceInternalStatuses.Douts;
using NORBETRA.Configurator.DeviceInternalStatuses.ResponseMappers;
using NORBETRA.Configurator.DeviceInternalStatuses.ResponseMappers.Results;
using NORBETRA.Configurator.DeviceInternalStatuses.TabControl.Maintenance;
using NORBETRA.Configurator.DeviceInternalStatuses.TabControl.Tst100Lock;
using NORBETRA.Configurator.Properties;
using SerialPortWrapper;
using UI.Core;
using UI.Core.Communication.Events.Notification;
using UI.Core.Communication.Models;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Device.Simulation;
using UI.Core.EventMessenger;
using Unity;
using Xunit;

namespace NORBETRA.Configurator.Tests
{
    /// <summary>
    /// The Status page's maintenance and lock tabs against a connected simulated NB920, driven
    /// through their commands; notices are recorded from the Messenger as the overlay gets them.
    /// (The poll, HTML export, GSM resets and status converters need WPF: InternalStatus holds a
    /// Visibility, so the Status page itself can't be built; its SD format handler is run on an
    /// unbuilt page.)
    /// </summary>
    [Collection("Device")]
    public class StatusTests : IDisposable
    {
        /// <summary>
        /// Every notification, in arrival order. Messages narrows it to the text of message
        /// notices, so Messages.Last() is the newest message.
        /// </summary>
        private readonly List<NotificationEventArgs> _notices = new List<NotificationEventArgs>();
        /// <summary>
        /// A unique folder per instance under the temp path. Dispose deletes it only if a capture
        /// created it, so files from one test never count in another's checks.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "status-tests-" + Guid.NewGuid().ToString("N"));

        public StatusTests()
        {
            // The instance itself is the subscriber token that Dispose passes to UnSubscribe.
            Messenger.Instance.Subscribe<NotificationEventArgs>(this, n => _notices.Add(n));
        }

        public void Dispose()
        {
            Messenger.Instance.UnSubscribe<NotificationEventArgs>(this);
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        private IEnumerable<string> Messages => _notices.OfType<MessageNotificationEventArgs>().Select(x => x.Message);

        /// <summary>Plugs and connects a device with the base spec selected, as the wizard does, and registers a locator holding a connection status view model.</summary>
        private static async Task<SimulatedDevice> Connect()
        {
            SimulatedDevice device = TestDevice.Plug();
            await TestDevice.ConnectAsync();
            // The locator holds only ConnectedDeviceStatusViewModel. The log capture test reads
            // that view model from the locator to see the connection scan restarted.
            TestDevice.RegisterLocator((nameof(ViewModelLocator.ConnectedDeviceStatusViewModel), new ConnectedDeviceStatusViewModel()));
            return device;
        }

        /// <summary>
        /// Expects exactly one zip in the folder and returns its entry names sorted, so comparisons
        /// don't depend on the order of entries.
        /// </summary>
        private static string[] ZipEntries(string folder) =>
            ZipFile.OpenRead(Directory.GetFiles(folder, "*.zip").Single()).Entries.Select(x => x.Name).OrderBy(x => x).ToArray();

        [Fact]
        public async Task CaptureLogZipsLogAndConfigurationAndResumesConnectionScan()
        {
            SimulatedDevice device = await Connect();
            device.LogLines.AddRange(new[] { "GSM: registered", "GNSS: fix" });
            Settings.Default.LogCaptureDumpDir = _folder;
            Settings.Default.LogCaptureTime = 0;
            var maintenance = new MaintenanceViewModel();
            var connectionStatus = ResourceLocator.Find<ViewModelLocator>("ViewModelLocator").ConnectedDeviceStatusViewModel;

            await maintenance.CaptureLogCommand.ExecuteAsync(null);
            // The capture is expected to leave the connection scan running. The test then switches
            // the scan off itself.
            Assert.True(connectionStatus.ScanRunning);
            connectionStatus.ScanRunning = false;

            // The zip holds the configuration and the log, and no working directory is left beside
            // it.
            Assert.Equal(new[] { "configuration.cfg", "log.txt" }, ZipEntries(_folder));
            Assert.Empty(Directory.GetDirectories(_folder));
            using (var zip = ZipFile.OpenRead(Directory.GetFiles(_folder, "*.zip").Single()))
            using (var log = new StreamReader(zip.GetEntry("log.txt").Open()))
            {
                // The log entry is the device's lines joined with the platform newline, with no
                // trailing newline. The capture also empties the device's log buffer.
                Assert.Equal("GSM: registered" + Environment.NewLine + "GNSS: fix", log.ReadToEnd());
            }
            Assert.Empty(device.LogLines);
            Assert.True(maintenance.Model.ShowLogOpen);
            // The first notice is the command-execution overlay and the last one hides it.
            Assert.IsType<CommandExecutionNotificationEventArgs>(_notices.First());
            Assert.IsType<HideNotificationEventArgs>(_notices.Last());
        }

        [Fact]
        public async Task CaptureDumpZipsDumpFilesAndFailsWhenSessionEnded()
        {
            SimulatedDevice device = await Connect();
            // One dump file on the device becomes a zip entry with the same name, beside the
            // configuration.
            device.DumpFiles["crash1.bin"] = new byte[] { 1, 2, 3 };
            Settings.Default.LogCaptureDumpDir = _folder;
            var maintenance = new MaintenanceViewModel();

            await maintenance.CaptureDumpCommand.ExecuteAsync(null);
            Assert.Equal(new[] { "configuration.cfg", "crash1.bin" }, ZipEntries(_folder));
            Assert.Empty(Directory.GetDirectories(_folder));
            Assert.True(maintenance.Model.ShowDumpOpen);

            // After a reboot the session has ended. The second capture reports that the device is
            // not connected and clears ShowDumpOpen, which the first capture had set.
            device.Reboot();
            await maintenance.CaptureDumpCommand.ExecuteAsync(null);
            Assert.Equal("Device is not connected", Messages.Last());
            Assert.False(maintenance.Model.ShowDumpOpen);
        }

        [Fact]
        public async Task CaptureAccelerometerWritesSamplesAndRefusesWhileRunning()
        {
            SimulatedDevice device = await Connect();
            // One sample of three axes. The capture is expected to write it under an x,y,z header
            // to a file matching acc_*.csv.
            device.AccSamples.Add(new short[] { 1, -2, 1000 });
            Settings.Default.AccCaptureDir = _folder;
            Settings.Default.AccCaptureTime = 1;
            var maintenance = new MaintenanceViewModel();

            await maintenance.CaptureAccCommand.ExecuteAsync(null);
            Assert.Equal(new[] { "x,y,z", "1,-2,1000" }, File.ReadAllLines(Directory.GetFiles(_folder, "acc_*.csv").Single()));
            Assert.True(maintenance.Model.ShowAccOpen);

            // A capture already running on the device: the start is refused and nothing is uploaded.
            device.AccCaptureRunning = true;
            await maintenance.CaptureAccCommand.ExecuteAsync(null);
            Assert.Equal("Accelerometer capture is already running", Messages.Last());
            // Still one csv file, so the refused start wrote nothing new.
            Assert.Single(Directory.GetFiles(_folder, "acc_*.csv"));
        }

        [Fact]
        public async Task ToggleOutputSwitchesDeviceOutputAndIgnoresUnknownOutput()
        {
            SimulatedDevice device = await Connect();
            // Two device outputs, the first off and the second on. The device's status reply is
            // wrapped as ResponseValues and mapped with false, which gives the tab one output per
            // device output.
            device.Douts.AddRange(new[] { false, true });
            var maintenance = new MaintenanceViewModel();
            var reply = device.ReadStatuses().Select(x => new ResponseValue(x.Key, x.Value)).ToList();
            maintenance.Model.Douts = new DoutsMapper().Map(reply, false);

            await maintenance.ToggleDoutStateAsyncCommand.ExecuteAsync(0);
            await maintenance.ToggleDoutStateAsyncCommand.ExecuteAsync(1);
            // Index 5 matches no output and is expected to change nothing. After the three calls
            // both device outputs are inverted, and the tab's states follow them.
            await maintenance.ToggleDoutStateAsyncCommand.ExecuteAsync(5);

            Assert.Equal(new[] { true, false }, device.Douts);
            Assert.Equal(new[] { DoutState.ON, DoutState.OFF }, maintenance.Model.Douts.Select(x => x.State));
        }

        [Fact]
        public async Task ServerLinkCheckReportsDeviceAnswer()
        {
            SimulatedDevice device = await Connect();
            var maintenance = new MaintenanceViewModel();

            // With ServerReachable left at its initial value the check reports failure. Once it is
            // set true, the device answers Success.
            await maintenance.CheckTsmConnection.ExecuteAsync(null);
            Assert.Equal("The device could not reach the server", Messages.Last());
            device.ServerReachable = true;
            await maintenance.CheckTsmConnection.ExecuteAsync(null);
            Assert.Equal("Success", Messages.Last());
        }

        [Fact]
        public async Task SdFormatAsksFirstThenFormatsTheCardOrShowsTheDevicesError()
        {
            SimulatedDevice device = await Connect();
            // The memory card status makes the handler see a card. The dump file lets the test see
            // whether the card was wiped.
            device.Statuses[SimulatedDevice.MemoryCardStateId] = new StatusData("1");
            device.DumpFiles["crash1.bin"] = new byte[] { 1 };
            // The page's constructor makes WPF statuses: an unbuilt page gets the two links its handler uses.
            Type type = typeof(DeviceInternalStatusesViewModel);
            object page = RuntimeHelpers.GetUninitializedObject(type);
            // GetUninitializedObject skips the constructor, so every other field stays null. The
            // two fields are set by name through reflection, so renaming either one breaks this
            // test only at run time.
            type.GetField("_commandExecutor", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(page, TestDevice.Executor);
            type.GetField("_awaitableCallBackNotification", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(page, DependencyFactory.Container.Resolve<IAwaitableCallBackNotification>());
            // OnFormatMicroSd is private and takes a CancellationToken. Invoke returns its Task,
            // which the test awaits.
            Func<Task> format = () => (Task)type.GetMethod("OnFormatMicroSd", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, new object[] { CancellationToken.None });
            var answers = new Queue<bool>(new[] { false, true, true });
            // Answers to the confirmation prompts, in order: decline, accept, accept. Each
            // CallbackNotificationEventArgs takes the next answer and calls the positive or the
            // negative callback.
            Messenger.Instance.Subscribe<CallbackNotificationEventArgs>(answers, p => { if (answers.Dequeue()) p.PositiveCallback(string.Empty); else p.NegativeCallback(); });
            try
            {
                // Declined: the card keeps its file and no message appears.
                await format();
                Assert.Single(device.DumpFiles);
                Assert.Empty(Messages);

                // Accepted: the dump files are cleared and completion is reported.
                await format();
                Assert.Empty(device.DumpFiles);
                Assert.Equal("Format completed", Messages.Last());

                device.Statuses.Remove(SimulatedDevice.MemoryCardStateId);
                // Even with the card status removed, the third format still prompts; it uses up
                // the last answer, as the empty queue shows. It then reports that there is no
                // card.
                await format();
                Assert.Equal("No memory card in the device", Messages.Last());
                Assert.Empty(answers);
            }
            finally
            {
                // Unsubscribed in finally because a leftover subscriber would dequeue from an
                // empty queue on a later prompt and throw.
                Messenger.Instance.UnSubscribe<CallbackNotificationEventArgs>(answers);
            }
        }

        [Fact]
        public async Task LevelSensorCalibrationMeasuresRowsAndFitsPolynomial()
        {
            SimulatedDevice device = await Connect();
            var maintenance = new MaintenanceViewModel();
            var rows = maintenance.Model.LlsMeasurements;

            // No sensor reported yet: measuring is refused.
            await maintenance.MeasureLlsCommand.ExecuteAsync(rows[0]);
            Assert.Equal("LLS sensor not selected", Messages.Last());

            // The sensor ids are also the IO keys the device is read from while measuring. Index 1
            // selects the second sensor.
            maintenance.UpdateLlsSensors(new List<LlsSensor> { new LlsSensor(50180, "LLS 1"), new LlsSensor(50290, "LLS 2") });
            maintenance.Model.SelectedSensorIndex = 1;
            for (var i = 0; i < rows.Count; i++)
            {
                // Device reads 3 + 2u + u^2 at user level u; the other sensor reads nonsense.
                double user = i * 10;
                // The four default rows get user levels 0, 10, 20 and 30. Before each measurement
                // the device value is set to 3 + 2u + u², for example 123 at u = 10.
                rows[i].UserValue = user;
                device.IoValues[50290] = new StatusData(3 + 2 * user + user * user);
                // The unselected sensor's −1 must never be recorded: DeviceValue comes only from
                // the selected sensor's IO key.
                device.IoValues[50180] = new StatusData(-1.0);
                await maintenance.MeasureLlsCommand.ExecuteAsync(rows[i]);
            }

            Assert.Equal(new[] { 3.0, 123, 443, 963 }, rows.Select(x => x.DeviceValue));
            // Four points from an exact quadratic give a0 = 3, a1 = 2, a2 = 1 and a cubic term of
            // 0, checked to six decimal places.
            Assert.Equal(3, maintenance.Model.A0Coefficient, 6);
            Assert.Equal(2, maintenance.Model.A1Coefficient, 6);
            Assert.Equal(1, maintenance.Model.A2Coefficient, 6);
            Assert.Equal(0, maintenance.Model.A3Coefficient, 6);
            Assert.Equal("LLS 2", maintenance.Model.SelectedSensor.Name);
        }

        [Fact]
        public async Task CalibrationTableKeepsFourRowsAndSensorIndexFitsNewList()
        {
            await Connect();
            var maintenance = new MaintenanceViewModel();
            var rows = maintenance.Model.LlsMeasurements;

            // Adding gives five rows. Two removals bring the table back to four and no lower, so
            // four is the minimum row count.
            await maintenance.AddRow.ExecuteAsync(null);
            Assert.Equal(5, rows.Count);
            await maintenance.RemoveRow.ExecuteAsync(rows[0]);
            await maintenance.RemoveRow.ExecuteAsync(rows[0]);
            Assert.Equal(4, rows.Count);
            rows[0].UserValue = 7;
            // Clearing keeps four rows and sets their user values to zero.
            await maintenance.ClearRows.ExecuteAsync(null);
            Assert.Equal(4, rows.Count);
            Assert.All(rows, x => Assert.Equal(0, x.UserValue));

            var three = new List<LlsSensor> { new LlsSensor(1, "a"), new LlsSensor(2, "b"), new LlsSensor(3, "c") };
            maintenance.UpdateLlsSensors(three);
            maintenance.Model.SelectedSensorIndex = 2;
            // Sending the same three sensors again keeps index 2. Sending only two, where index 2
            // no longer exists, resets the index to 0.
            maintenance.UpdateLlsSensors(three);
            Assert.Equal(2, maintenance.Model.SelectedSensorIndex);
            maintenance.UpdateLlsSensors(three.Take(2).ToList());
            Assert.Equal(0, maintenance.Model.SelectedSensorIndex);
        }

        /// <summary>Lock panel of the base spec (2 locks) with lock 1 numbered "L1" and that lock in radio range.</summary>
        private static async Task<(SimulatedDevice, Tst100LockViewModel)> ConnectLock()
        {
            SimulatedDevice device = await Connect();
            device.Locks["L1"] = new SimulatedLock { Password = "1234", BatteryLevel = 80 };
            // The lock panel is built from the lock settings of the configuration that Connect
            // made current.
            var locks = new Tst100LockViewModel(TestDevice.Provider.Provide().Value.TstLockConfiguration);
            // Only lock 0 gets a number, so lock 1 stays unnumbered for the no-answer case.
            locks.Locks[0].LockNumber.SetValue("L1");
            return (device, locks);
        }

        [Fact]
        public async Task LockConnectUnlockStatusAndBackToConfiguration()
        {
            var (device, locks) = await ConnectLock();
            TstLock tstLock = locks.Locks[0];
            // Each lock slot binds three parameters. For the first lock, type, number and battery
            // are expected to use ids 14000 to 14002.
            Assert.Equal(new[] { 14000, 14001, 14002 }, new[] { tstLock.Type, tstLock.LockNumber, tstLock.Battery }.Select(x => x.ParameterId));
            Assert.Equal(new[] { "None", "Padlock", "Cable lock" }, tstLock.TypeItems.Select(x => x.Text));

            // A lock with no number set does not answer.
            await locks.ConnectCommand.ExecuteAsync(1);
            Assert.False(locks.Locks[1].Connected);
            // The message embeds the lock's empty number, which leaves the double space.
            Assert.Equal("Lock  does not answer", Messages.Last());

            await locks.ConnectCommand.ExecuteAsync(0);
            Assert.True(tstLock.Connected);
            // Lock index 0 is reported as lock no 1, counting from one.
            Assert.Equal("Successfully connected to lock no 1.", Messages.Last());

            await locks.UnlockCommand.ExecuteAsync(0);
            Assert.True(tstLock.Unlocked);
            // Unlock changes both the view model and the simulated lock's status.
            Assert.Equal(TstStatus.Unlocked, device.Locks["L1"].Status);

            device.Locks["L1"].BatteryLevel = 75;
            // UpdateStatus reads the lock again: the new battery level of 75 and the Unlocked
            // status arrive, and the current action returns to None.
            await locks.UpdateStatusCommand.ExecuteAsync(0);
            Assert.Equal(TstStatus.Unlocked, tstLock.LockStatus);
            Assert.Equal(75, tstLock.BatteryStatus);
            Assert.Equal(TstCurrentAction.None, tstLock.TstCurrentAction);

            // GoToConfiguration runs synchronously and drops the lock connection.
            locks.GoToConfigurationCommand.Execute(0);
            Assert.False(tstLock.Connected);
        }

        [Fact]
        public async Task LockPasswordChangeChecksEntriesAndCurrentPassword()
        {
            var (device, locks) = await ConnectLock();
            TstLock tstLock = locks.Locks[0];
            await locks.ConnectCommand.ExecuteAsync(0);
            // Opens the password form for lock 0.
            locks.PasswordChangeCommand.Execute(0);
            Assert.True(tstLock.PasswordChangeIsActive);

            // Repeat differs: refused before anything is sent.
            tstLock.PasswordModel.CurrentPassword = "1234";
            tstLock.PasswordModel.NewPassword = "5678";
            tstLock.PasswordModel.RepeatPassword = "5679";
            await locks.SetNewPasswordCommand.ExecuteAsync(0);
            Assert.Equal("Passwords do not match", Messages.Last());

            // Wrong current password: the lock refuses.
            tstLock.PasswordModel.CurrentPassword = "0000";
            tstLock.PasswordModel.RepeatPassword = "5678";
            await locks.SetNewPasswordCommand.ExecuteAsync(0);
            Assert.Equal("Failed to set new password: Wrong lock password", Messages.Last());
            // The lock keeps its password after refusing.
            Assert.Equal("1234", device.Locks["L1"].Password);

            tstLock.PasswordModel.CurrentPassword = "1234";
            // With the correct current password and matching entries, the simulated lock takes the
            // new password and the form closes.
            await locks.SetNewPasswordCommand.ExecuteAsync(0);
            Assert.Equal("5678", device.Locks["L1"].Password);
            Assert.False(tstLock.PasswordChangeIsActive);
            Assert.Equal("Successfully changed password", Messages.Last());

            locks.PasswordChangeCommand.Execute(0);
            // Reopening the form starts with a null new password, so the previous entry isn't
            // shown again.
            Assert.Null(tstLock.PasswordModel.NewPassword);
            locks.ExitPasswordChangeCommand.Execute(0);
            Assert.False(tstLock.PasswordChangeIsActive);
        }

        [Fact]
        public async Task PolledLockStatusesFillLocksAndSkipUnknownSlots()
        {
            var (_, locks) = await ConnectLock();

            // The status for slot 1 lands in Locks[1]. Slot 4, beyond the base spec's two locks,
            // is skipped without error, and Locks[0], which gets no status, stays Unknown.
            locks.UpdateLockStatuses(new[]
            {
                new LockInternalStatuses(1, 52670, 52680) { LockStatusValue = (int)TstStatus.Unlocked, BatteryLevelStatusValue = 40 },
                new LockInternalStatuses(4, 52760, 52770) { LockStatusValue = (int)TstStatus.Locked, BatteryLevelStatusValue = 90 }
            });

            Assert.Equal(TstStatus.Unlocked, locks.Locks[1].LockStatus);
            Assert.Equal(40, locks.Locks[1].BatteryStatus);
            Assert.Equal(TstStatus.Unknown, locks.Locks[0].LockStatus);
        }
    }
}

/*
 * Tests the Dallas, iButton log, RS232/RS485 and level-sensor pages and the presets dialog, each
 * against a plugged simulated device using the base configuration. The constructor points presets
 * at a fresh temporary folder and subscribes to the messenger in place of the notification
 * overlay, so prompts are answered by _answerYes and counted, and failure messages are collected.
 * Online connects a device set up by the caller, and Until polls for up to five seconds for a
 * page's background scan to produce a result. The preset tests send save and load messages, as a
 * table would, and check the files written to the folder and the values that come back into the
 * table and the parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Configuration.Generator.Shared.XmlModels;
using Configuration.Generator.Shared.XmlModels.Presets;
using NORBETRA.Configurator.AssignableSensors.CustomControl;
using NORBETRA.Configurator.Dallas;
using NORBETRA.Configurator.DynamicTable.Presets;
using NORBETRA.Configurator.Generated;
using NORBETRA.Configurator.IButtonLogScenario;
using NORBETRA.Configurator.Properties;
using NORBETRA.Configurator.Rs232Rs485;
using NORBETRA.Portation;
using UI.Core;
using UI.Core.Communication.Events.Notification;
using UI.Core.Communication.Events.Presets;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Conventions;
using UI.Core.Device.Simulation;
using UI.Core.EventMessenger;
using UI.Core.Factory;
using UI.Core.Factory.Controls;
using UI.Core.Helpers.Enums;
using Xunit;

namespace NORBETRA.Configurator.Tests
{
    public class PagesTests : IDisposable
    {
        /// <summary>
        /// A new folder name per test instance, so preset files from one test never match another.
        /// </summary>
        private readonly string _presetsDir = Path.Combine(Path.GetTempPath(), "presets-" + Guid.NewGuid().ToString("N"));
        private readonly List<string> _failures = new List<string>();
        /// <summary>
        /// Read each time a prompt arrives, so a test can decline one prompt and accept the next.
        /// </summary>
        private bool _answerYes = true;
        private int _prompts;

        public PagesTests()
        {
            TestDevice.SelectBaseConfiguration();
            TestDevice.Plug();
            Settings.Default.PresetsDir = _presetsDir;
            // Answers prompts and collects failures as the notification overlay would.
            Messenger.Instance.Subscribe<CallbackNotificationEventArgs>(this, x =>
            {
                _prompts++;
                if (_answerYes) x.PositiveCallback(null); else x.NegativeCallback();
            });
            Messenger.Instance.Subscribe<MessageNotificationEventArgs>(this, x =>
            {
                if (x.NotificationType == NotificationType.Failure) _failures.Add(x.Message);
            });
        }

        /// <summary>
        /// Removes this test's subscriptions and the folder, so later tests neither receive its
        /// prompts nor see its preset files.
        /// </summary>
        public void Dispose()
        {
            Messenger.Instance.UnSubscribe<CallbackNotificationEventArgs>(this);
            Messenger.Instance.UnSubscribe<MessageNotificationEventArgs>(this);
            // Preset view models subscribe under their type, so this removes those made by this
            // test before the next one sends preset messages.
            Messenger.Instance.UnSubscribe<PresetsMessageEventArgs>(typeof(PresetsViewModel));
            if (Directory.Exists(_presetsDir)) Directory.Delete(_presetsDir, true);
        }

        /// <summary>
        /// Returns the first generated view of the given configuration type from the provided
        /// configuration.
        /// </summary>
        private static T Page<T>() where T : ViewConfigurationBase => TestDevice.Provider.Provide().Value.GeneratedViewsList.OfType<T>().First();

        private static ViewConfiguration LlsPage => TestDevice.Provider.Provide().Value.GeneratedViewsList.OfType<ViewConfiguration>().First(x => x.Name == "LLS");

        /// <summary>A plugged device with its parts set, connected online as the wizard leaves it.</summary>
        private static async Task<SimulatedDevice> Online(Action<SimulatedDevice> setUp)
        {
            var device = TestDevice.Plug();
            setUp(device);
            await TestDevice.ConnectAsync();
            // Put online after connecting, so pages run their live scans rather than treating the
            // configuration as offline.
            TestDevice.CurrentDevice.SetConfigurationTypeOnline();
            return device;
        }

        private static async Task Until(Func<bool> condition)
        {
            // Polls every 50 ms up to 100 times, about five seconds, then asserts, so a timeout
            // fails with the condition still false.
            for (int i = 0; i < 100 && !condition(); i++)
                await Task.Delay(50);
            Assert.True(condition());
        }

        [Fact]
        public async Task DallasScanAddsAndRemovesSensorIdsWhileShown()
        {
            // The third id is zero and stands for an empty slot the page must skip.
            var device = await Online(d => d.SensorIds[SensorType.DallasTemperature] = new List<ulong> { 0x28FF0A1B2C3D4E5F, 0x12A, 0 });
            TestDevice.CurrentDevice.StatusProtocolFeatures = StatusProtocolFeatures.DallasTemperatureSensors;
            var sensors = new AssignableSensorsCollection();
            // The page is expected to fill the collection registered under this name.
            ResourceLocator.Register("AssignableSensorsCollection", sensors);
            var page = new DallasViewModel();
            Assert.True(page.CreateControls(Page<DallasConfiguration>()).IsSuccess);
            // The page's single group box holds four sensor id controls.
            Assert.Equal(4, page.Model.Controls.OfType<GroupBoxControl>().Single().Controls.OfType<SensorIdControl>().Count());

            page.OnChangedInit();
            try
            {
                // Empty slots (all zero) are skipped; ids are hex with whole bytes.
                await Until(() => sensors.AssignableSensors.Count == 4);
                // "-1" and "0" come first, ahead of the two ids from the device, which makes four
                // entries.
                Assert.Equal(new[] { "-1", "0", "28FF0A1B2C3D4E5F", "0000012A" }, sensors.AssignableSensors.Select(x => x.Id));

                // Removing an id from the device makes the running scan drop its entry.
                device.SensorIds[SensorType.DallasTemperature].Remove(0x12A);
                await Until(() => sensors.AssignableSensors.Count == 3);
                Assert.DoesNotContain(sensors.AssignableSensors, x => x.Id == "0000012A");
            }
            finally
            {
                // Stops the scan even when an assert fails.
                page.OnChangeCleanup();
            }
        }

        [Fact]
        public async Task IbuttonPageListsLoginIdsOnlyWithBothFeatures()
        {
            await Online(d =>
            {
                d.LoginIds.AddRange(new ulong[] { 0x1122334455667788, 0x99 });
                d.Features.Add(HwFeatures.HARDWARE_FEATURE_BUTTON_LOG_DETAILED_SCENARIO);
            });
            // A 50 ms scan interval keeps the polling in Until short.
            var page = new IbuttonLogScenarioViewModel(TestDevice.Executor, TestDevice.CurrentDevice) { ScanInterval = 50 };
            Assert.True(page.CreateControls(Page<IbuttonLogScenarioConfiguration>()).IsSuccess);
            Assert.Equal(3, page.Model.Controls.Count);

            // The hardware feature alone is not enough.
            page.OnInit();
            // OnInit with only the hardware feature leaves the list hidden; it also needs the
            // LogInList status feature set below.
            Assert.False(page.IsLoggedIdListVisible);

            TestDevice.CurrentDevice.StatusProtocolFeatures = StatusProtocolFeatures.LogInList;
            page.OnChangedInit();
            try
            {
                Assert.True(page.IsLoggedIdListVisible);
                await Until(() => page.Model.LogInIds.Count == 2);
                // Ids are kept under keys 1 and 2 in the order the device returns them.
                Assert.Equal(0x1122334455667788UL, page.Model.LogInIds[1]);
                Assert.Equal(0x99UL, page.Model.LogInIds[2]);
            }
            finally
            {
                page.OnChangeCleanup();
            }
        }

        [Fact]
        public void Rs232Rs485PageSetsPortModeParameter()
        {
            var page = new Rs232Rs485ViewModel();
            Assert.True(page.CreateControls(Page<Rs232Rs485Configuration>()).IsSuccess);
            var mode = (ComboBoxControl)page.Model.Controls.FindControl(153);

            // Picking the "LLS" mode writes 3 straight into parameter 153 of the shared property
            // vault.
            mode.SelectedItem = mode.Collection.Single(x => x.Text == "LLS");

            Assert.Equal((byte)3, PropertyVault.Default.Properties[153].GetValue());
        }

        [Fact]
        public async Task LevelSensorPageShowsLevelsOnlyWhileShown()
        {
            var device = await Online(d => d.IoValues[50180] = new StatusData(350));
            var page = new GeneratedViewModel();
            Assert.True(page.CreateControls(LlsPage, TestDevice.Provider).IsSuccess);
            var sensor = page.Model.Controls.OfType<GroupBoxControl>().SelectMany(x => x.Controls).OfType<LlsControl>().First();

            page.OnChangedInit();
            // Equals is used because Level is compared with a boxed int.
            await Until(() => Equals(sensor.Level, 350));
            page.OnChangeCleanup();

            device.IoValues[50180] = new StatusData(400);
            await Task.Delay(1300);
            // Once cleanup has run, the device's new value of 400 never reaches the control, even
            // after 1.3 seconds.
            Assert.Equal(350, sensor.Level);
        }

        /// <summary>
        /// A new LLS page for each call, returning its table whose cells hold ControlBase controls.
        /// </summary>
        private DataTable Table()
        {
            var page = new GeneratedViewModel();
            page.CreateControls(LlsPage, TestDevice.Provider);
            return page.Model.Controls.OfType<TableControl>().Single().DataTable;
        }

        [Fact]
        public void FirstPresetOfTableIsSavedAndNameIsNotReused()
        {
            var presets = new PresetsViewModel();
            var table = Table();
            ((ControlBase)table.Rows[1][1]).UpdateValue("120");

            // The save message opens the dialog for preset id 1 with this table.
            Messenger.Instance.Send(PresetsMessageEventArgs.SavePreset(1, table));
            Assert.True(presets.Model.Visible);
            presets.Model.NewPresetName = "Tank";
            presets.SaveCommand.Execute(null);

            var saved = FileStore.Instance.XmlDeserialize<Preset>(Path.Combine(_presetsDir, "Tank.xml")).Value;
            Assert.Equal(1, saved.Id);
            Assert.Contains(saved.Cells, x => x.Row == 1 && x.Column == 1 && x.Value == "120");
            // Column 0 is left out of the saved cells.
            Assert.DoesNotContain(saved.Cells, x => x.Column == 0);
            Assert.Empty(_failures);

            // An existing name or no name is refused.
            Messenger.Instance.Send(PresetsMessageEventArgs.SavePreset(1, table));
            presets.Model.NewPresetName = "Tank";
            presets.SaveCommand.Execute(null);
            presets.Model.NewPresetName = " ";
            presets.SaveCommand.Execute(null);
            // A repeated name and a blank name each add one failure, and no second file is
            // written.
            Assert.Equal(2, _failures.Count);
            Assert.Single(Directory.GetFiles(_presetsDir));
        }

        private void WritePresets()
        {
            Directory.CreateDirectory(_presetsDir);
            // Preset 1 fills two cells of row 0 and asks to set parameter 3020 to 100.
            var tank = new Preset { Id = 1, Cells = { new Cell { Row = 0, Column = 1, Value = "10" }, new Cell { Row = 0, Column = 2, Value = "5" } } };
            tank.Changes = new PresetChanges { Message = "Sets the tank volume", Parameters = { new PresetParameterToChange { Id = 3020, ToValue = "100" } } };
            FileStore.Instance.XmlSerialize(tank, Path.Combine(_presetsDir, "Tank.xml"));
            // A preset of another table, and a file that is no preset.
            FileStore.Instance.XmlSerialize(new Preset { Id = 2, Cells = { new Cell { Row = 0, Column = 1, Value = "99" } } }, Path.Combine(_presetsDir, "Other.xml"));
            // Neither of these two files is listed for table 1: one has id 2 and the other can't
            // be read as a preset.
            File.WriteAllText(Path.Combine(_presetsDir, "Broken.xml"), "not xml");
        }

        [Fact]
        public void LoadPresetAsksForItsChangesThenFillsTable()
        {
            WritePresets();
            var presets = new PresetsViewModel();
            var table = Table();
            ((ControlBase)table.Rows[0][1]).UpdateValue("0");
            PropertyVault.Default.UpdateProperty(3020, 0);

            Messenger.Instance.Send(PresetsMessageEventArgs.LoadPreset(1, table));
            // Only presets whose id matches the table's id are offered.
            Assert.Equal(new[] { "Tank" }, presets.Model.ListOfMatchingPresets.Select(x => x.Name));
            presets.Model.SelectedPreset = presets.Model.ListOfMatchingPresets[0];

            // Declined: nothing changes.
            _answerYes = false;
            presets.LoadCommand.Execute(null);
            // Declining the prompt leaves the cell at 0.
            Assert.Equal((ushort)0, ((ControlBase)table.Rows[0][1]).Property.GetValue());

            _answerYes = true;
            presets.LoadCommand.Execute(null);
            // Each load asks once, so two loads make two prompts.
            Assert.Equal(2, _prompts);
            Assert.False(presets.Model.Visible);
            Assert.Equal((ushort)10, ((ControlBase)table.Rows[0][1]).Property.GetValue());
            Assert.Equal((ushort)5, ((ControlBase)table.Rows[0][2]).Property.GetValue());
            // An accepted load also applies the preset's parameter change, and the cells take
            // ushort values.
            Assert.Equal((ushort)100, PropertyVault.Default.Properties[3020].GetValue());
        }

        [Fact]
        public void LoadWithoutMatchingPresetsIsRefusedAndDeleteRemovesFile()
        {
            WritePresets();
            var presets = new PresetsViewModel();

            // No preset file has id 3, so the dialog stays hidden and one failure is reported.
            Messenger.Instance.Send(PresetsMessageEventArgs.LoadPreset(3, Table()));
            Assert.False(presets.Model.Visible);
            Assert.Single(_failures);

            Messenger.Instance.Send(PresetsMessageEventArgs.LoadPreset(1, Table()));
            Assert.True(presets.Model.Visible);
            presets.CancelCommand.Execute(null);
            Assert.False(presets.Model.Visible);

            // Delete takes the preset item and removes only its file; Other.xml is kept.
            presets.DeleteCommand.Execute(presets.Model.ListOfMatchingPresets[0]);
            Assert.False(File.Exists(Path.Combine(_presetsDir, "Tank.xml")));
            Assert.True(File.Exists(Path.Combine(_presetsDir, "Other.xml")));
        }
    }
}

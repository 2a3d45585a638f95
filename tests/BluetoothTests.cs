/*
 * Runs the Bluetooth and Bluetooth 4.0 page view models against a simulated device. Each test
 * plugs and connects through TestDevice, seeds the simulation's nearby, paired, PIN or BLE device
 * tables, runs the page's commands, and then checks both the simulation's state and the page
 * model. Prompts and warnings that the pages send through the Messenger are recorded or answered
 * by subscribers the tests add in place of the notification overlay. Every test that adds such a
 * subscriber releases it in a finally block. The Collection attribute puts all these tests into
 * one xUnit collection, so they run one after another over the shared TestDevice and
 * Messenger.Instance.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Configuration.Generator.Shared.XmlModels;
using NORBETRA.Configurator.Bluetooth;
using NORBETRA.Configurator.Bluetooth40;
using UI.Core.Communication.Events.Notification;
using UI.Core.Conventions;
using UI.Core.Device.Simulation;
using UI.Core.EventMessenger;
using UI.Core.Factory.Controls;
using Xunit;

namespace NORBETRA.Configurator.Tests
{
    [Collection("Device")]
    public class BluetoothTests
    {
        /// <summary>
        /// Addresses are twelve hex digits. They key the simulation's dictionaries, and the page is
        /// expected to report them back unchanged as the Address of its listed devices.
        /// </summary>
        private const string Phone = "A1B2C3D4E5F6";
        private const string Headset = "0A0B0C0D0E0F";

        /// <summary>Plugs a device and opens a session on it, as the wizard's connect does.</summary>
        private static async Task<SimulatedDevice> Connect()
        {
            // Plug returns the simulation itself, so the test can seed its tables after connecting
            // and before creating the page.
            SimulatedDevice device = TestDevice.Plug();
            await TestDevice.ConnectAsync();
            return device;
        }

        private static T View<T>() where T : ViewConfiguration
        {
            // The base configuration is selected first so the provider generates views from it.
            // Single fails the test unless exactly one generated view has type T.
            TestDevice.SelectBaseConfiguration();
            return TestDevice.Provider.Provide().Value.GeneratedViewsList.OfType<T>().Single();
        }

        /// <summary>
        /// Adds each message of type T sent through the Messenger to the returned list. The new
        /// object handed out as subscriber is the key the caller must pass to UnSubscribe, or the
        /// subscription stays in place for later tests.
        /// </summary>
        private static List<T> Collect<T>(out object subscriber)
        {
            var messages = new List<T>();
            subscriber = new object();
            Messenger.Instance.Subscribe<T>(subscriber, messages.Add);
            return messages;
        }

        // Bluetooth page

        [Fact]
        public async Task PageShowsControlsAndPairedListOnEntry()
        {
            SimulatedDevice device = await Connect();
            // Seeded before the page exists, so the paired list can only come from the device,
            // read when OnChangedInit runs.
            device.BluetoothPaired[Phone] = "Phone";
            var page = new BluetoothViewModel();

            Assert.True(page.CreateControls(View<BluetoothConfiguration>()).IsSuccess);
            page.OnChangedInit();

            // Expects the five controls generated from the base configuration's Bluetooth view,
            // ids 800 to 804, in this order.
            Assert.Equal(new[] { 800, 801, 802, 803, 804 }, page.Model.Controls.Select(x => x.ParameterId));
            Assert.True(page.Model.BluetoothControlVisible);
            Assert.Equal(Phone, Assert.Single(page.Model.PairedDevices).Address);
        }

        [Fact]
        public async Task ScanFindsDevicesInRangeUntilTheRadioStops()
        {
            SimulatedDevice device = await Connect();
            device.BluetoothNearby[Phone] = "Phone";
            device.BluetoothNearby[Headset] = "Headset";
            var page = new BluetoothViewModel();

            // Awaiting the command waits for the whole scan to end.
            await page.ScanAsyncCommand.ExecuteAsync(null);

            // A finished scan is expected to leave the device discoverable, its scan stopped, and
            // both seeded names listed, Phone before Headset.
            Assert.True(device.BluetoothDiscoverable);
            Assert.False(device.BluetoothScanRunning);
            Assert.Equal(new[] { "Phone", "Headset" }, page.Model.FoundDevices.Select(x => x.Name));
            Assert.True(page.ScanAsyncCommand.CanExecute(null));
        }

        [Fact]
        public async Task StopEndsARunningScan()
        {
            SimulatedDevice device = await Connect();
            // Five nearby devices with addresses 000000000000 to 000000000004. With five of them,
            // a scan cut short by Stop can be seen to have found fewer than all.
            for (int i = 0; i < 5; i++)
                device.BluetoothNearby["00000000000" + i] = "Device " + i;
            var page = new BluetoothViewModel();
            // Stop is disabled while no scan is running.
            Assert.False(page.StopScanAsyncCommand.CanExecute(null));

            // Not awaited, so the scan is still running when Stop's CanExecute is checked and Stop
            // is executed.
            Task scan = page.ScanAsyncCommand.ExecuteAsync(null);
            Assert.True(page.StopScanAsyncCommand.CanExecute(null));
            await page.StopScanAsyncCommand.ExecuteAsync(null);
            // The scan task is awaited only after Stop, so the assertions below see the state
            // after the scan has ended.
            await scan;

            Assert.False(device.BluetoothScanRunning);
            // Fewer than five entries in BluetoothDiscovered shows the scan ended before every
            // nearby device was found.
            Assert.True(device.BluetoothDiscovered.Count < 5);
            Assert.True(page.ScanAsyncCommand.CanExecute(null));
        }

        [Fact]
        public async Task PairAsksForThePinAndListsThePairedDevice()
        {
            SimulatedDevice device = await Connect();
            device.BluetoothNearby[Phone] = "Phone";
            device.BluetoothPins[Phone] = "1234";
            var page = new BluetoothViewModel();
            await page.ScanAsyncCommand.ExecuteAsync(null);
            page.Model.SelectedFoundDevice = page.Model.FoundDevices.Single();
            // Records every PIN prompt. The same overlay key is used below for a second
            // subscription that answers the prompt.
            var prompts = Collect<CallbackNotificationEventArgs>(out object overlay);

            try
            {
                // Answers with the PIN seeded for Phone, as a user typing 1234 would.
                Messenger.Instance.Subscribe<CallbackNotificationEventArgs>(overlay, e => e.PositiveCallback("1234"));
                await page.PairAsyncCommand.ExecuteAsync(null);
            }
            finally
            {
                // UnSubscribe is called with the key shared by the recording and the answering
                // subscriptions.
                Messenger.Instance.UnSubscribe<CallbackNotificationEventArgs>(overlay);
            }

            // Exactly one prompt was sent, and its Message is the device's name, not its address.
            Assert.Equal("Phone", Assert.Single(prompts).Message);
            // After pairing, the simulation holds the name under the address in its paired table.
            Assert.Equal("Phone", device.BluetoothPaired[Phone]);
            Assert.Equal(Phone, Assert.Single(page.Model.PairedDevices).Address);
        }

        [Fact]
        public async Task WrongPinAsksAgainAndCancelLeavesTheDeviceUnpaired()
        {
            SimulatedDevice device = await Connect();
            device.BluetoothNearby[Phone] = "Phone";
            device.BluetoothPins[Phone] = "1234";
            var page = new BluetoothViewModel();
            await page.ScanAsyncCommand.ExecuteAsync(null);
            page.Model.SelectedFoundDevice = page.Model.FoundDevices.Single();
            int asked = 0;
            var overlay = new object();

            try
            {
                // asked counts the prompts. The first is answered with 0000 against the seeded
                // 1234, so the page must prompt again. The second is cancelled with
                // NegativeCallback, which must end pairing.
                Messenger.Instance.Subscribe<CallbackNotificationEventArgs>(overlay, e =>
                {
                    if (asked++ == 0)
                        e.PositiveCallback("0000");
                    else
                        e.NegativeCallback();
                });
                await page.PairAsyncCommand.ExecuteAsync(null);
            }
            finally
            {
                Messenger.Instance.UnSubscribe<CallbackNotificationEventArgs>(overlay);
            }

            // Exactly two prompts: one wrong PIN and one cancel, with no third attempt.
            Assert.Equal(2, asked);
            Assert.Empty(device.BluetoothPaired);
            Assert.Empty(page.Model.PairedDevices);
            // Pair is usable again after a cancelled pairing.
            Assert.True(page.PairAsyncCommand.CanExecute(null));
        }

        [Fact]
        public async Task PairOrRemoveWithNothingSelectedOnlyWarns()
        {
            SimulatedDevice device = await Connect();
            device.BluetoothNearby[Phone] = "Phone";
            device.BluetoothPaired[Headset] = "Headset";
            var page = new BluetoothViewModel();
            page.OnChangedInit();
            // Warnings arrive as MessageNotificationEventArgs and are collected in the order they
            // are sent.
            var failures = Collect<MessageNotificationEventArgs>(out object overlay);

            try
            {
                // Neither SelectedFoundDevice nor SelectedPairedDevice is set, so both commands
                // are expected to stop at their selection check and only warn.
                await page.PairAsyncCommand.ExecuteAsync(null);
                await page.ClearByAddressAsyncCommand.ExecuteAsync(null);
            }
            finally
            {
                Messenger.Instance.UnSubscribe<MessageNotificationEventArgs>(overlay);
            }

            Assert.Equal(new[] { "Can not pair. Device not selected.", "Select device to remove" }, failures.Select(x => x.Message));
            // PairingAddress stays null, so no pairing was started on the simulation.
            Assert.Null(device.PairingAddress);
            Assert.Single(device.BluetoothPaired);
            Assert.Single(page.Model.PairedDevices);
        }

        [Fact]
        public async Task ClearOneThenAllPairedDevices()
        {
            SimulatedDevice device = await Connect();
            device.BluetoothPaired[Phone] = "Phone";
            device.BluetoothPaired[Headset] = "Headset";
            var page = new BluetoothViewModel();
            page.OnChangedInit();

            // The device to remove is selected by address rather than by position in
            // PairedDevices.
            page.Model.SelectedPairedDevice = page.Model.PairedDevices.First(x => x.Address == Phone);
            await page.ClearByAddressAsyncCommand.ExecuteAsync(null);
            Assert.Equal(new[] { Headset }, device.BluetoothPaired.Keys);
            Assert.Equal(Headset, Assert.Single(page.Model.PairedDevices).Address);
            // Removing the selected device also clears the selection.
            Assert.Null(page.Model.SelectedPairedDevice);

            // Clear-all needs no selection.
            await page.ClearAllPairedListAsyncCommand.ExecuteAsync(null);
            Assert.Empty(device.BluetoothPaired);
            Assert.Empty(page.Model.PairedDevices);
        }

        [Fact]
        public async Task CommandsOnALostSessionChangeNothing()
        {
            SimulatedDevice device = await Connect();
            device.BluetoothNearby[Phone] = "Phone";
            device.BluetoothPaired[Headset] = "Headset";
            var page = new BluetoothViewModel();
            // Reboot drops the session opened by Connect while the page already exists, so the
            // commands below run on a lost session.
            device.Reboot();

            await page.ScanAsyncCommand.ExecuteAsync(null);
            await page.ClearAllPairedListAsyncCommand.ExecuteAsync(null);

            // Nothing is found, the paired device is kept, and Scan can be used again afterwards.
            Assert.Empty(page.Model.FoundDevices);
            Assert.Single(device.BluetoothPaired);
            Assert.True(page.ScanAsyncCommand.CanExecute(null));
        }

        // Bluetooth 4.0 page

        private static SimulatedBleDevice Sensor()
        {
            // A BLE device with two services, the first with two characteristics and the second
            // with one, each characteristic given a property byte. The tests below expect the
            // address and UUID bytes to come back as upper-case hex strings, such as C00102030405
            // and 181A.
            var sensor = new SimulatedBleDevice { Address = new byte[] { 0xC0, 0x01, 0x02, 0x03, 0x04, 0x05 }, SignalStrength = -60, Name = "Sensor" };
            var environment = new SimulatedBleService { Uuid = new byte[] { 0x18, 0x1A } };
            environment.Characteristics.Add(new KeyValuePair<byte[], byte>(new byte[] { 0x2A, 0x6E }, 0x12));
            environment.Characteristics.Add(new KeyValuePair<byte[], byte>(new byte[] { 0x2A, 0x6F }, 0x02));
            var battery = new SimulatedBleService { Uuid = new byte[] { 0x18, 0x0F } };
            battery.Characteristics.Add(new KeyValuePair<byte[], byte>(new byte[] { 0x2A, 0x19 }, 0x12));
            sensor.Services.Add(environment);
            sensor.Services.Add(battery);
            return sensor;
        }

        [Fact]
        public async Task Ble40ControlsAndConnectionsMenu()
        {
            await Connect();
            var page = new Bluetooth40ViewModel();

            Assert.True(page.CreateControls(View<Bluetooth40Configuration>()).IsSuccess);

            // 1304 is the humidity characteristic id in the menu checked below, so finding its
            // control shows the page built its controls.
            Assert.NotNull(page.Model.Controls.FindControl(1304));
            // Each connection entry names the id of its address control. Each submenu names the
            // service and characteristic control ids the copy command fills, and the copy test at
            // the end relies on these ids.
            Assert.Equal(new[] { "Connection #1", "Connection #2" }, page.ContextMenu.Select(x => x.Header));
            Assert.Equal(new[] { 1300, 1310 }, page.ContextMenu.Select(x => x.AddressId));
            Assert.Equal(new[] { ("temperature", 1301, 1302), ("humidity", 1303, 1304) },
                page.ContextMenu[0].SubMenus.Select(x => (x.ConnectionType, x.ServiceId, x.CharacteristicId)));
            Assert.Equal(("battery", 1311, 1312), page.ContextMenu[1].SubMenus.Select(x => (x.ConnectionType, x.ServiceId, x.CharacteristicId)).Single());
        }

        [Fact]
        public async Task Ble40PanelShownOnlyWhenConnectedWithBleScan()
        {
            await Connect();
            var page = new Bluetooth40ViewModel();

            // The simulated device's default features are expected not to include BleScanEnabled,
            // so the panel starts hidden.
            page.OnChangedInit();
            Assert.False(page.Model.BluetoothControlVisible);

            // The panel is expected to show when BleScanEnabled is one of the flags, here set
            // together with Mqtt.
            TestDevice.CurrentDevice.StatusProtocolFeatures = StatusProtocolFeatures.BleScanEnabled | StatusProtocolFeatures.Mqtt;
            page.OnChangedInit();
            Assert.True(page.Model.BluetoothControlVisible);

            // A disconnected device hides the panel even while BleScanEnabled stays set.
            // OnChangedInit is called again each time before visibility is checked.
            TestDevice.CurrentDevice.Connected = false;
            page.OnChangedInit();
            Assert.False(page.Model.BluetoothControlVisible);
        }

        [Fact]
        public async Task Ble40ScanThenReadServicesOfTheSelectedDevice()
        {
            SimulatedDevice device = await Connect();
            device.BleDevices.Add(Sensor());
            device.BleDevices.Add(new SimulatedBleDevice { Address = new byte[] { 0xD0, 0, 0, 0, 0, 1 }, SignalStrength = -90, Name = "Tag" });
            var page = new Bluetooth40ViewModel();
            // GetServices is disabled before any device is found and selected.
            Assert.False(page.GetServicesAsyncCommand.CanExecute(null));

            await page.ScanAsyncCommand.ExecuteAsync(null);
            // The address bytes become upper-case hex, C0 01 02 03 04 05 giving C00102030405.
            // Signal strength and name pass through unchanged, and devices keep the order in which
            // they were added.
            Assert.Equal(new[] { ("C00102030405", -60, "Sensor"), ("D00000000001", -90, "Tag") },
                page.Model.FoundBleDevices.Select(x => (x.Address, x.SignalStrength, x.Name)));

            page.Model.SelectedFoundBleDevice = page.Model.FoundBleDevices[0];
            await page.GetServicesAsyncCommand.ExecuteAsync(null);

            // Services and their characteristics come back as hex UUID strings with the property
            // byte unchanged, in the order the simulation holds them.
            var services = page.Model.SelectedFoundBleDevice.BleServices;
            Assert.Equal(new[] { "181A", "180F" }, services.Select(x => x.PrimaryService));
            Assert.Equal(new[] { ("2A6E", (byte)0x12), ("2A6F", (byte)0x02) }, services[0].Characteristics.Select(x => (x.Characteristic, x.Property)));
            Assert.Equal("2A19", services[1].Characteristics.Single().Characteristic);
        }

        [Fact]
        public async Task Ble40ServicesOfADeviceGoneOutOfRangeLeaveAnEmptyList()
        {
            SimulatedDevice device = await Connect();
            device.BleDevices.Add(Sensor());
            var page = new Bluetooth40ViewModel();
            await page.ScanAsyncCommand.ExecuteAsync(null);
            page.Model.SelectedFoundBleDevice = page.Model.FoundBleDevices[0];
            await page.GetServicesAsyncCommand.ExecuteAsync(null);

            // Emptying BleDevices takes the sensor out of range. The second read must replace the
            // earlier services with an empty list, not keep them, and must leave the command
            // usable.
            device.BleDevices.Clear();
            await page.GetServicesAsyncCommand.ExecuteAsync(null);

            Assert.Empty(page.Model.SelectedFoundBleDevice.BleServices);
            Assert.True(page.GetServicesAsyncCommand.CanExecute(null));
        }

        [Fact]
        public async Task Ble40CopiesAddressServiceAndCharacteristicIntoAConnection()
        {
            SimulatedDevice device = await Connect();
            device.BleDevices.Add(Sensor());
            var page = new Bluetooth40ViewModel();
            page.CreateControls(View<Bluetooth40Configuration>());
            await page.ScanAsyncCommand.ExecuteAsync(null);
            // found keeps the selected device, so its service and characteristic selection can be
            // set below.
            var found = page.Model.SelectedFoundBleDevice = page.Model.FoundBleDevices[0];
            await page.GetServicesAsyncCommand.ExecuteAsync(null);
            // No service and characteristic chosen yet: nothing is written, not even the address.
            page.CopyValuesToConnectionCommand.Execute(page.ContextMenu[0].SubMenus[0]);
            // Controls start with an empty string, so this shows nothing was written to the
            // address control 1300.
            Assert.Equal("", page.Model.Controls.FindControl(1300).Property.GetValue());
            found.SelectedBleService = found.BleServices[0];
            // Selects the second characteristic, 2A6F, of the first service, 181A.
            found.SelectedBleService.SelectedBleCharacteristic = found.SelectedBleService.Characteristics[1];

            // A submenu of an older menu (the page's controls were rebuilt since) writes nothing.
            var stale = page.ContextMenu[1].SubMenus[0];
            // Rebuilding the controls leaves stale, connection 2's battery entry, pointing at the
            // older menu, so copying it must leave address control 1310 empty.
            page.CreateControls(View<Bluetooth40Configuration>());
            page.CopyValuesToConnectionCommand.Execute(stale);
            Assert.Equal("", page.Model.Controls.FindControl(1310).Property.GetValue());

            // Copying into connection 1's humidity entry writes the address to 1300, service 181A
            // to 1303 and characteristic 2A6F to 1304.
            page.CopyValuesToConnectionCommand.Execute(page.ContextMenu[0].SubMenus.First(x => x.ConnectionType == "humidity"));

            Assert.Equal("C00102030405", page.Model.Controls.FindControl(1300).Property.GetValue());
            Assert.Equal("181A", page.Model.Controls.FindControl(1303).Property.GetValue());
            Assert.Equal("2A6F", page.Model.Controls.FindControl(1304).Property.GetValue());
            // The same connection's temperature controls are left untouched.
            Assert.Equal("", page.Model.Controls.FindControl(1301).Property.GetValue());
        }
    }
}

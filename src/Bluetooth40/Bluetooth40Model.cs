/*
 * Holds the state a Bluetooth 4.0 view binds to: a visibility flag, the list of found BLE devices
 * and the selected device.
 */
using System.Collections.ObjectModel;
using UI.Core.Interfaces;
using NORBETRA.Configurator.Bluetooth40.Models;

namespace NORBETRA.Configurator.Bluetooth40
{
	public class Bluetooth40Model : ConfigurableModelAbstract
	{
		public Bluetooth40Model()
		{
			// The list is created up front so it is never null before the first result arrives;
			// visibility starts true.
			FoundBleDevices = new ObservableCollection<FoundBleDevice>();
			BluetoothControlVisible = true;
		}

		public bool BluetoothControlVisible
		{
			get { return _bluetoothControlVisible; }
			set { SetProperty(ref _bluetoothControlVisible, value); }
		}

		public ObservableCollection<FoundBleDevice> FoundBleDevices
		{
			get { return _foundBleDevices; }
			set { SetProperty(ref _foundBleDevices, value); }
		}

		public FoundBleDevice SelectedFoundBleDevice
		{
			get { return _selectedFoundBleDevice; }
			set { SetProperty(ref _selectedFoundBleDevice, value); }
		}

		private bool _bluetoothControlVisible;
		private ObservableCollection<FoundBleDevice> _foundBleDevices;

		private FoundBleDevice _selectedFoundBleDevice;
	}
}

/*
 * Observable model for one device found by a BLE scan. It holds raw address bytes for later
 * service queries, the same address as a dashless hex string for display and copying, signal
 * strength and name. BleServices starts empty and is refilled by each service query, and
 * SelectedBleService leads to the service's selected characteristic.
 */
using System;
using System.Collections.ObjectModel;
using Jalterex.WPF.Base;

namespace NORBETRA.Configurator.Bluetooth40.Models {
	public class FoundBleDevice : Model {
		private byte[] _addressBytes;
		private string _address;
		private int _signalStrength;
		private string _name;
		private ObservableCollection<BleService> _bleServices;
		private BleService _selectedBleService;

		public byte[] AddressBytes {
			get => _addressBytes;
			set => SetProperty(ref _addressBytes, value);
		}

		public string Address {
			get => _address;
			set => SetProperty(ref _address, value);
		}

		public int SignalStrength {
			get => _signalStrength;
			set => SetProperty(ref _signalStrength, value);
		}

		public string Name {
			get => _name;
			set => SetProperty(ref _name, value);
		}

		public ObservableCollection<BleService> BleServices {
			get => _bleServices;
			set => SetProperty(ref _bleServices, value);
		}

		public BleService SelectedBleService {
			get => _selectedBleService;
			set => SetProperty(ref _selectedBleService, value);
		}

		public FoundBleDevice(byte[] addressBytes, int signalStrength, string name) {
			AddressBytes = addressBytes;
			// Reads the backing field rather than the parameter, so AddressBytes must be assigned
			// first.
			Address = BitConverter.ToString(_addressBytes).Replace("-", "");
			SignalStrength = signalStrength;
			Name = name;
			BleServices = new ObservableCollection<BleService>();
		}
	}
}

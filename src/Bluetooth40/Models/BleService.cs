/*
 * Observable model for one BLE primary service. Its id bytes become an uppercase hex string
 * without dashes, and the characteristics collection starts empty so the service parser can add to
 * it right away. SelectedBleCharacteristic holds the user's choice, which the copy command
 * requires before it writes values.
 */
using System;
using System.Collections.ObjectModel;
using Jalterex.WPF.Base;

namespace NORBETRA.Configurator.Bluetooth40.Models {
	public class BleService : Model {
		private string _primaryService;
		private ObservableCollection<BleCharacteristic> _characteristics;
		private BleCharacteristic _selectedBleCharacteristic;

		public string PrimaryService {
			get => _primaryService;
			set => SetProperty(ref _primaryService, value);
		}

		public BleService(byte[] primaryService) {
			PrimaryService = BitConverter.ToString(primaryService).Replace("-", "");
			Characteristics = new ObservableCollection<BleCharacteristic>();
		}

		public ObservableCollection<BleCharacteristic> Characteristics {
			get => _characteristics;
			set => SetProperty(ref _characteristics, value);
		}

		public BleCharacteristic SelectedBleCharacteristic {
			get => _selectedBleCharacteristic;
			set => SetProperty(ref _selectedBleCharacteristic, value);
		}
	}
}

/*
 * Observable model for one BLE characteristic: its id bytes become a dashless hex string, and a
 * property byte is set after construction when the response carries one.
 */
using System;
using Jalterex.WPF.Base;

namespace NORBETRA.Configurator.Bluetooth40.Models {
	public class BleCharacteristic : Model {
		private string _characteristic;
		private byte _property;

		public string Characteristic {
			get => _characteristic;
			set => SetProperty(ref _characteristic, value);
		}

		public BleCharacteristic(byte[] characteristic) {
			Characteristic = BitConverter.ToString(characteristic).Replace("-", "");
		}

		public byte Property {
			get => _property;
			set => SetProperty(ref _property, value);
		}
	}
}

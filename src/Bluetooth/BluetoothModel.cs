/*
 * Holds the state the classic Bluetooth view binds to: a visibility flag, the lists of discovered
 * and paired devices, and the selected entry in each list. The view model fills and clears both
 * lists in place. Both collections are created once in the constructor, and every setter goes
 * through SetProperty.
 */
using System.Collections.ObjectModel;
using UI.Core.Interfaces;

namespace NORBETRA.Configurator.Bluetooth
{
	public class BluetoothModel : ConfigurableModelAbstract
	{
		public BluetoothModel()
		{
			FoundDevices = new ObservableCollection<FoundDevice>();
			PairedDevices = new ObservableCollection<PairedDevice>();
			// Starts visible, but BluetoothViewModel replaces this value in its object initializer
			// based on the current connection.
			BluetoothControlVisible = true;
		}

		public bool BluetoothControlVisible
		{
			get { return _bluetoothControlVisible; }
			set { SetProperty(ref _bluetoothControlVisible, value); }
		}

		public ObservableCollection<FoundDevice> FoundDevices
		{
			get { return _foundDevices; }
			set { SetProperty(ref _foundDevices, value); }
		}

		public ObservableCollection<PairedDevice> PairedDevices
		{
			get { return _pairedDevices; }
			set { SetProperty(ref _pairedDevices, value); }
		}

		public FoundDevice SelectedFoundDevice
		{
			get { return _selectedFoundDevice; }
			set { SetProperty(ref _selectedFoundDevice, value); }
		}

		public PairedDevice SelectedPairedDevice
		{
			get { return _selectedPairedDevice; }
			set { SetProperty(ref _selectedPairedDevice, value); }
		}

		private bool _bluetoothControlVisible;
		private ObservableCollection<FoundDevice> _foundDevices;
		private ObservableCollection<PairedDevice> _pairedDevices;

		private FoundDevice _selectedFoundDevice;
		private PairedDevice _selectedPairedDevice;
	}
}

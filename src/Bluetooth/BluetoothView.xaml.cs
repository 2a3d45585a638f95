using System.Windows.Controls;

namespace NORBETRA.Configurator.Bluetooth
{
	/// <summary>
	/// Interaction logic for BluetoothView.xaml
	/// </summary>
	public partial class BluetoothView : UserControl
	{
		/// <summary>
		/// Loads the XAML layout for the Bluetooth page.
		/// </summary>
		public BluetoothView()
		{
			InitializeComponent();
		}
	}
}

using System.Windows.Controls;

namespace NORBETRA.Configurator.Bluetooth40
{
	/// <summary>
	/// Interaction logic for Bluetooth40View.xaml
	/// </summary>
	public partial class Bluetooth40View : UserControl
	{
		/// <summary>
		/// Loads the XAML layout for the low-energy page.
		/// </summary>
		public Bluetooth40View()
		{
			InitializeComponent();
		}
	}
}

/*
 * Code-behind that only loads the presets view's XAML.
 */
using System.Windows.Controls;

namespace NORBETRA.Configurator.DynamicTable.Presets
{
	public partial class PresetsView : UserControl
	{
		public PresetsView()
		{
			InitializeComponent();
		}
	}
}

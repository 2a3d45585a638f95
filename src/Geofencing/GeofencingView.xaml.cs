using System.Windows.Controls;

namespace NORBETRA.Configurator.Geofencing
{
    /// <summary>
    /// Interaction logic for GeofencingView.xaml
    /// </summary>
    public partial class GeofencingView : UserControl
    {
        public GeofencingView()
        {
            InitializeComponent();
            // Each time the page is shown, the I/O-dependency warnings of its zones are recomputed.
            Loaded += (s, e) => ((GeofencingViewModel)DataContext).GeofencingViewLoadedCommand.Execute(null);
        }
    }
}

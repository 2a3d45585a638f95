/*
 * On each Loaded event, runs the GeofencingViewModel's loaded command with a null parameter; any
 * other DataContext is ignored.
 */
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
            Loaded += (sender, e) => (DataContext as GeofencingViewModel)?.GeofencingViewLoadedCommand.Execute(null);
        }
    }
}

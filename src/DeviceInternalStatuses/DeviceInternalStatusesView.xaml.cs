namespace NORBETRA.Configurator.DeviceInternalStatuses
{
    /// <summary>
    /// Interaction logic for DeviceInternalStatusesView.xaml
    /// </summary>
    public partial class DeviceInternalStatusesView
    {
        /// <summary>
        /// Designer-generated initialization only.
        /// </summary>
        public DeviceInternalStatusesView()
        {
            InitializeComponent();
        }
    }
}

// Build-only placeholder for ViewModelLocator.cs (issue 10) with the members the Status page and ConnectedDeviceStatusViewModel read; delete it when ViewModelLocator.cs joins the build.
using NORBETRA.Configurator.ConnectedDeviceStatus;

namespace NORBETRA.Configurator
{
    public sealed class ViewModelLocator
    {
        public ConnectedDeviceStatusViewModel ConnectedDeviceStatusViewModel { get; } = new ConnectedDeviceStatusViewModel();

        public dynamic CommandViewModel { get; }
    }
}

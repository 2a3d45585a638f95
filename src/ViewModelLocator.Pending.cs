// Build-only placeholder for ViewModelLocator.cs and MainWindowViewModel.cs (issue 10) with the members the pages in the build read; delete it when they join the build.
using Jalterex.WPF.Base;
using NORBETRA.Configurator.ConnectedDeviceStatus;

namespace NORBETRA.Configurator
{
    public sealed class ViewModelLocator : ViewModel
    {
        public ConnectedDeviceStatusViewModel ConnectedDeviceStatusViewModel { get; } = new ConnectedDeviceStatusViewModel();

        public dynamic CommandViewModel { get; }

        public MainWindowViewModel MainViewModel { get; } = new MainWindowViewModel();
    }

    public class MainWindowViewModel : ViewModel
    {
        private bool _isEnabled = true;

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetProperty(ref _isEnabled, value); }
        }
    }
}

// Placeholder until issue 10 brings ViewModelLocator.cs and MainWindowViewModel.cs into the build:
// only what the pages already in the build use (MainViewModel.IsEnabled). Issue 10 deletes this file.
using Jalterex.WPF.Base;

namespace NORBETRA.Configurator
{
    public sealed class ViewModelLocator : ViewModel
    {
        public ViewModelLocator()
        {
            MainViewModel = new MainWindowViewModel();
        }

        public MainWindowViewModel MainViewModel { get; }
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

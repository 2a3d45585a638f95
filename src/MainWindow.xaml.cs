using System.ComponentModel;
using System.Windows;

namespace NORBETRA.Configurator
{
    public partial class MainWindow
    {
        public MainWindow() => InitializeComponent();

        private ViewModelLocator Locator => (ViewModelLocator)DataContext;

        private void Window_Loaded(object sender, RoutedEventArgs e) => Locator.MainViewModel.OnLoadCommand.Execute(null);

        /// <summary>
        /// Always cancels closing: the window closes only through OnCloseCommand, which may ask to
        /// save the changes first and then exits the application.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            Locator.MainViewModel.OnCloseCommand.Execute(null);
        }
    }
}

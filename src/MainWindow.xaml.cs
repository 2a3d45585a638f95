using System.ComponentModel;

namespace NORBETRA.Configurator
{
    public partial class MainWindow
    {
        public MainWindow() => InitializeComponent();
        /// <summary>
        /// Always cancels closing, so this window never closes through the Closing path.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e) => e.Cancel = true;
    }
}

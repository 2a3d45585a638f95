/*
 * Code-behind for the notification view; it only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace NORBETRA.Configurator.Notification
{
    public partial class NotificationView : UserControl
    {
        public NotificationView()
        {
            InitializeComponent();
        }
    }
}

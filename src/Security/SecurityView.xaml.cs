/*
 * Code-behind for the security view; the constructor only loads its XAML through
 * InitializeComponent.
 */
namespace NORBETRA.Configurator.Security
{
    public partial class SecurityView
    {
        public SecurityView()
        {
            InitializeComponent();
        }
    }
}

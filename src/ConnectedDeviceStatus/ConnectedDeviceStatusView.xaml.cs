/*
 * Code-behind for the connected-device status view; its constructor only loads the content defined
 * in XAML.
 */
namespace NORBETRA.Configurator.ConnectedDeviceStatus
{
  public partial class ConnectedDeviceStatusView
  {
    #region Constructor

    public ConnectedDeviceStatusView()
    {
      InitializeComponent();
    }
        #endregion Constructor

    }
}

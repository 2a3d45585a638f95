using System.Windows;

namespace NORBETRA.Configurator.DeviceInternalStatuses.Sockets.Model
{
    /// <summary>
    /// One server socket of the device: its label, its state and, when the device reports it, its
    /// type.
    /// </summary>
    public class SocketsModelBase
    {
        public string SocketLabel { get; set; }
        public string Type { get; set; }
        public object Socket { get; set; }
        public Visibility TypeVisibility => string.IsNullOrEmpty(Type) ? Visibility.Collapsed : Visibility.Visible;
    }
}

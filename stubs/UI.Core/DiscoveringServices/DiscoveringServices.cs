// Stand-in for UI.Core's serial and Bluetooth discovering services (see DiscoveringServiceBase).
using SerialPortWrapper;

namespace UI.Core.DiscoveringServices.Serial
{
    public class SerialPortDiscoveringServiceBase : DiscoveringServiceBase
    {
        public static SerialPortDiscoveringServiceBase Default { get; } = new SerialPortDiscoveringServiceBase();

        private SerialPortDiscoveringServiceBase() : base(ConnectionType.Com)
        {
        }
    }
}

namespace UI.Core.DiscoveringServices.Bluetooth
{
    public class BluetoothDiscoveringServiceBase : DiscoveringServiceBase
    {
        public static BluetoothDiscoveringServiceBase Default { get; } = new BluetoothDiscoveringServiceBase();

        private BluetoothDiscoveringServiceBase() : base(ConnectionType.BlueTooth)
        {
        }
    }
}

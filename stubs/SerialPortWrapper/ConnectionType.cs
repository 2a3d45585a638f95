// Stand-in for SerialPortWrapper's link kind.
namespace SerialPortWrapper
{
    public enum ConnectionType
    {
        Com,
        BlueTooth
    }
}

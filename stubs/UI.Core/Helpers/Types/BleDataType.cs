// Stand-in for UI.Core's kinds of entry in a Bluetooth Low Energy services reply.
namespace UI.Core.Helpers.Types
{
    public enum BleDataType
    {
        PrimaryService,
        Characteristic,
        Property
    }
}

// Stand-in for UI.Core's ICCID binding states of a device (binding of the device to its SIM card).
namespace UI.Core.Helpers.Enums
{
    public enum IccidBindStatus
    {
        NotInitialized,
        BindInitializing,
        Bind,
        Enabled,
        Disabled,
        Locked,
        ForceLocked
    }
}

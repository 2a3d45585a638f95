// Stand-in for UI.Core's SIM PIN operation codes.
namespace UI.Core.Helpers.Enums
{
    public enum SimPinOperationCode
    {
        EnterPin,
        EnablePinProtection,
        DisablePinProtection,
        ChangePin,
        ToggleActiveSim
    }
}

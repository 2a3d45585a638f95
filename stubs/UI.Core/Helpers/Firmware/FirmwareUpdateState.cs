// Stand-in for UI.Core's firmware update stages.
namespace UI.Core.Helpers.Firmware
{
    public enum FirmwareUpdateState
    {
        Initializing,
        TwoStages,
        End
    }
}

// Stand-in for UI.Core's answers of a device to the ICCID bind and unlock commands.
namespace UI.Core.Helpers.Enums
{
    public enum IccidBindReturnCode
    {
        Success,
        Failed
    }

    public enum IccidUnlockReturnCode
    {
        Success,
        Failed
    }
}

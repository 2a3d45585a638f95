// Stand-in for UI.Core's ids of the single status parameters a device answers (the program casts the number it needs).
namespace UI.Core.Communication.Requests
{
    public enum DeviceStatusParameterId : uint
    {
    }
}

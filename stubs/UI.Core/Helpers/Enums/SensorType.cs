// Stand-in for UI.Core's kinds of bus sensor whose ids the device can list.
namespace UI.Core.Helpers.Enums
{
    public enum SensorType
    {
        DallasTemperature
    }
}

// Stand-in for UI.Core's device family list: families whose devices the program treats apart.
namespace UI.Core.Communication
{
    public static class DeviceExceptionalFeatures
    {
        public enum DeviceFamily
        {
            Other,
            FMX64,
            TAT
        }
    }
}

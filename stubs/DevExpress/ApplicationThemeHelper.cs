// Stand-in for DevExpress.Xpf.Core's theme helper: holds the choice of the legacy default theme.
namespace DevExpress.Xpf.Core
{
    public static class ApplicationThemeHelper
    {
        public static bool UseLegacyDefaultTheme { get; set; }
    }
}

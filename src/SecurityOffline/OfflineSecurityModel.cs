using UI.Core.Interfaces;

namespace NORBETRA.Configurator.SecurityOffline
{
    /// <summary>
    /// Holds the keyword control of an offline configuration.
    /// </summary>
    public class OfflineSecurityModel : ConfigurableModelAbstract
    {
    }
}

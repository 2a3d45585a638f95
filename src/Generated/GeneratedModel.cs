using UI.Core.Interfaces;

namespace NORBETRA.Configurator.Generated
{
    public class GeneratedModel : ConfigurableModelAbstract
    {
    }
}

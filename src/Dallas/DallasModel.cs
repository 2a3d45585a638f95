/*
 * Empty model for the Dallas view; everything comes from ConfigurableModelAbstract.
 */
using UI.Core.Interfaces;

namespace NORBETRA.Configurator.Dallas
{
    public class DallasModel : ConfigurableModelAbstract
    {
    }
}

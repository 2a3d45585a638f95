/*
 * Model of the RS232/RS485 page; it adds nothing to its base class.
 */
using UI.Core.Interfaces;

namespace NORBETRA.Configurator.Rs232Rs485
{
    public class Rs232Rs485Model : ConfigurableModelAbstract
    {
    }
}

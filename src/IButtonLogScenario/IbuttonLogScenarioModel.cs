/*
 * Holds login ids keyed by integer, starting empty; the view model replaces the whole dictionary
 * on each scan.
 */
using System.Collections.Generic;
using UI.Core.Interfaces;

namespace NORBETRA.Configurator.IButtonLogScenario
{
    public class IbuttonLogScenarioModel : ConfigurableModelAbstract
    {
        private Dictionary<int, ulong> _logInIds;

        public IbuttonLogScenarioModel()
        {
            LogInIds = new Dictionary<int, ulong>();
        }

        public Dictionary<int, ulong> LogInIds
        {
            get => _logInIds;
            set => SetProperty(ref _logInIds, value);
        }
    }
}

using System.Collections.Generic;
using Configuration.Generator;
using Configuration.Generator.Shared.XmlModels;
using NORBETRA.Configurator.Container;
using Jalterex.Functional;
using UI.Core;
using UI.Core.Factory.Controls;
using UI.Core.Interfaces;
using Unity;

namespace NORBETRA.Configurator.SecurityOffline
{
    /// <summary>
    /// Security page of an offline configuration: the configuration's keyword parameter, which is
    /// saved with the configuration and set on the device when the file is loaded into it.
    /// </summary>
    [DynamicContent(typeof(OfflineSecurityView))]
    public class OfflineSecurityViewModel : ConfigurableViewModelAbstract<UiControl, OfflineSecurityModel>
    {
        private readonly IConfigurationProvider _configurationProvider = DependencyFactory.Container.Resolve<IConfigurationProvider>();

        public sealed override OfflineSecurityModel Model { get; set; }

        public OfflineSecurityViewModel()
        {
            Model = new OfflineSecurityModel();
        }

        public Result CreateControls(UiControl keyword)
        {
            Model.Controls = new List<UiControl> { keyword }.GenerateControls(_configurationProvider);
            return Result.Ok();
        }
    }
}

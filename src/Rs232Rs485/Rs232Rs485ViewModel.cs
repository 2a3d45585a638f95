/*
 * Backs the RS232/RS485 page: the constructor gives it a fresh model, and CreateControls fills
 * that model's controls from the page's configuration, using the configuration provider taken from
 * the program's container.
 */
using Configuration.Generator;
using Configuration.Generator.Shared.XmlModels;
using NORBETRA.Configurator.Container;
using Jalterex.Functional;
using UI.Core;
using UI.Core.Factory.Controls;
using UI.Core.Interfaces;
using Unity;

namespace NORBETRA.Configurator.Rs232Rs485
{
    /// <summary>
    /// The RS232/RS485 page: the port modes and baud rates generated from its configuration.
    /// </summary>
    [DynamicContent(typeof(Rs232Rs485View))]
    public class Rs232Rs485ViewModel : ConfigurableViewModelAbstract<Rs232Rs485Configuration, Rs232Rs485Model>
    {
        /// <summary>
        /// Resolved when each view model is constructed, so IConfigurationProvider must already be
        /// registered in the container, or construction fails.
        /// </summary>
        private readonly IConfigurationProvider _configurationProvider = DependencyFactory.Container.Resolve<IConfigurationProvider>();

        public sealed override Rs232Rs485Model Model { get; set; }

        public Rs232Rs485ViewModel()
        {
            Model = new Rs232Rs485Model();
        }

        /// <summary>
        /// Always returns success as written, and it replaces any controls the model held before.
        /// </summary>
        public Result CreateControls(Rs232Rs485Configuration configuration)
        {
            Model.Controls = configuration.UiControls.GenerateControls(_configurationProvider);
            return Result.Ok();
        }
    }
}

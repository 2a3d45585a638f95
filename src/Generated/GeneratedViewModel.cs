using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Configuration.Generator;
using Configuration.Generator.Shared.XmlModels;
using log4net;
using Jalterex.Functional;
using UI.Core;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Factory.Controls;
using UI.Core.Interfaces;

namespace NORBETRA.Configurator.Generated
{
    /// <summary>
    /// A page of controls generated from a configuration view. While it is shown online, the
    /// level sensors on it show their current level, read from the device every second.
    /// </summary>
    [DynamicContent(typeof(GeneratedView))]
    public class GeneratedViewModel : ConfigurableViewModelAbstract<ViewConfiguration, GeneratedModel>
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(GeneratedViewModel));
        private readonly CommandExecutor _commandExecutor = ResourceLocator.Find<CommandExecutor>("CommandExecutor", false);

        public sealed override GeneratedModel Model { get; set; }

        public override bool HaveInfiniteTask => true;

        public GeneratedViewModel()
        {
            Model = new GeneratedModel();
        }

        public Result CreateControls(ViewConfiguration configuration, IConfigurationProvider configurationProvider)
        {
            Model.Controls = configuration.UiControls.GenerateControls(configurationProvider);
            return Result.Ok();
        }

        public override async Task InfiniteScan(CancellationToken cancellationToken)
        {
            var levelSensors = Model.Controls.OfType<GroupBoxControl>().SelectMany(v => v.Controls).OfType<LlsControl>().ToList();
            while (!cancellationToken.IsCancellationRequested)
            {
                var result = await _commandExecutor.OnGetIoStatus(cancellationToken);
                if (result.IsFailure)
                {
                    Log.Warn($"Could not read level sensors. {result.Error}");
                }
                else
                {
                    foreach (var levelSensor in levelSensors)
                    {
                        var value = result.Value.FirstOrDefault(x => System.Convert.ToInt32(x.Key) == levelSensor.IoId);
                        levelSensor.Level = (value.Value as StatusData)?.ConvertedValue;
                    }
                }

                try
                {
                    await Task.Delay(1000, cancellationToken);
                }
                catch (TaskCanceledException)
                {
                    break;
                }
            }
        }
    }
}

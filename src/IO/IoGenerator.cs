using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Configuration.Generator;
using Configuration.Generator.Shared.XmlModels;
using Jalterex.Functional;
using Jalterex.WPF.Base.UserControls.StateSwitch;
using UI.Core;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Controls;
using UI.Core.Factory;
using UI.Core.Factory.Controls;

namespace NORBETRA.Configurator.IO
{
    /// <summary>
    /// Fills the I/O page's model from its configuration and keeps the I/O values read from the device.
    /// </summary>
    public class IoGenerator
    {
        private static readonly TimeSpan ScanPeriod = TimeSpan.FromSeconds(1);
        private readonly IoModel _model;
        private readonly IConfigurationProvider _configurationProvider;

        public IoGenerator(IoModel model, IConfigurationProvider configurationProvider)
        {
            _model = model;
            _configurationProvider = configurationProvider;
        }

        /// <summary>One row per configured I/O; clicks on a row's priority states go to <paramref name="onItemMouseUp"/>.</summary>
        public Result CreateControls(IoConfiguration configuration, Action<StateItemBase, IoItem, IoTrackItem> onItemMouseUp)
        {
            if (configuration.IoItems.Count == 0)
            {
                return Result.Fail("Empty I/O configuration");
            }
            _model.IoTrackItems = new ObservableCollection<IoTrackItem>(configuration.IoItems.Select(ioItem => new IoTrackItem(
                ioItem,
                ioItem.PriorityUiControl == null ? null : new PriorityControl(ioItem.PriorityUiControl, PropertyVault.Default.GenerateProperty(ioItem.PriorityUiControl)),
                ioItem.UiControls.GenerateControls(_configurationProvider),
                onItemMouseUp)));
            return Result.Ok();
        }

        /// <summary>Reads the I/O values from the device into the rows until cancelled; a failed read is tried again on the next round.</summary>
        public async Task InfiniteScan(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                var communication = ResourceLocator.Find<ICommunication>(nameof(CommandExecutor));
                var values = await communication.OnGetIoStatus(cancellationToken);
                if (values.IsSuccess)
                {
                    foreach (IoTrackItem item in _model.IoTrackItems)
                    {
                        var value = values.Value.FirstOrDefault(x => Convert.ToString(x.Key) == item.Name.PropertyId);
                        item.Value = (value.Value as StatusData)?.ConvertedValue;
                    }
                }
                try
                {
                    await Task.Delay(ScanPeriod, cancellationToken);
                }
                catch (TaskCanceledException)
                {
                    return;
                }
            }
        }
    }
}

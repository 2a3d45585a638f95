using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Configuration.Generator.Shared.Types;
using Configuration.Generator.Shared.XmlModels;
using NORBETRA.Configurator.AssignableSensors.CustomControl;
using NORBETRA.Configurator.Dallas;
using Jalterex.Functional;
using UI.Core;
using UI.Core.Conventions;
using UI.Core.Device;
using UI.Core.Factory.Controls;
using UI.Core.Helpers.Enums;
using UI.Core.Interfaces;
using Unity;

namespace NORBETRA.Configurator.Dallas
{
    /// <summary>
    /// Polls the connected device for one-wire temperature sensor IDs and keeps the shared
    /// assignable sensors list in step with what the device reports.
    /// </summary>
    public class DallasViewModel : ConfigurableViewModelAbstract<DallasConfiguration, DallasModel>
    {
        #region Fields

        private readonly CurrentDevice _currentDevice = ResourceLocator.Find<CurrentDevice>("CurrentDevice");
        private readonly CommandExecutor _commandExecutor = ResourceLocator.Find<CommandExecutor>("CommandExecutor");
        private readonly AssignableSensorsCollection _llsItems;

        private static readonly log4net.ILog Log =
            log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private CancellationTokenSource _cancellationTokenSource;

        private readonly Configuration.Generator.IConfigurationProvider _configurationProvider =
          Container.DependencyFactory.Container.Resolve<Configuration.Generator.IConfigurationProvider>();

        #endregion Fields

        #region Properties

        public override sealed DallasModel Model { get; set; }

        #endregion Properties

        #region  ConstructorAndDestructor

        public DallasViewModel()
        {
            _llsItems = ResourceLocator.Find<AssignableSensorsCollection>("AssignableSensorsCollection");
            Model = new DallasModel();
        }

        #endregion ConstructorAndDestructor

        #region PublicMethods

        public Result CreateControls(DallasConfiguration configuration)
        {
            Model.Controls = Generators.GenerateControls(configuration.UiControls, _configurationProvider);
            return Result.Ok();
        }

        public override void OnChangedInit()
        {
            if(_currentDevice.ConfigurationType == ConfigurationType.Offline)
            {
                return;
            }
            if (!_currentDevice.StatusProtocolFeatures.HasFlag(StatusProtocolFeatures.DallasTemperatureSensors)
                && !_currentDevice.FwHwFeatures.HasFeature(HwFeatureOption.LowLevelSensors))
            {
                return;
            }
            // A live token source means a scan loop is already running, so a second init must not
            // start a parallel one.
            if (_cancellationTokenSource != null && !_cancellationTokenSource.IsCancellationRequested)
            {
                return;
            }
            _cancellationTokenSource = new CancellationTokenSource();
            // Started without awaiting so init returns at once; the loop is stopped only through
            // OnChangeCleanup cancelling this source.
            InfiniteScan(_cancellationTokenSource.Token);
        }

        /// <summary>
        /// Runs until the token is cancelled. The initial delay throws on cancellation and is not
        /// caught, so cancelling in the first second ends the task faulted as cancelled rather than
        /// through the loop.
        /// </summary>
        public override async Task InfiniteScan(CancellationToken cancellationToken)
        {
            await Task.Delay(1000, cancellationToken);
            while (!cancellationToken.IsCancellationRequested)
            {
                var result = await ManageDallasTemperatureSensorsIds(cancellationToken);
                // After a failed read, wait two seconds before retrying instead of the usual one.
                if (result.IsFailure )
                {
                    await Task.Delay(2000, cancellationToken);
                    continue;
                }
                try
                {
                    await Task.Delay(1000, cancellationToken);
                }
                catch (Exception)
                {
                    break;
                }

            }
        }

        private async Task<Result> ManageDallasTemperatureSensorsIds(CancellationToken cancellationToken)
        {
            var result = await _commandExecutor.GetSenorsIds(SensorType.DallasTemperature, cancellationToken);
            if (result.IsFailure)
            {
                Log.ErrorFormat("Failed to get Dallas Temperature sensors' ids. {0}", result.Error);
                return Result.Fail("Failed to get Dallas Temeprature sensors' ids");
            }

            var sensorIds = GetListOfDallasTemperatureSensorsIdsFromBytes(result.Value);
            Log.DebugFormat("Got {0} Dallas Temperature sensors ids", sensorIds.Count);

            UpdateSensorsModel(sensorIds);
            return Result.Ok();
        }

        /// <summary>
        /// Splits the reply into 8-byte IDs. A trailing partial chunk is ignored, and all-zero IDs
        /// are skipped as empty slots.
        /// </summary>
        private List<string> GetListOfDallasTemperatureSensorsIdsFromBytes(byte[] sensorsIdsBytes)
        {
            var listOfIds = new List<string>();
            var numOfIds = sensorsIdsBytes.Length / 8;
            for (var i = 1; i <= numOfIds; i++)
            {
                var id = new byte[8];
                Array.Copy(sensorsIdsBytes, (i - 1) * 8, id, 0, 8);
                // Reversing before BitConverter makes the first received byte the most
                // significant, on a little-endian machine.
                Array.Reverse(id);
                var idFromBytes = BitConverter.ToInt64(id, 0);
                if (idFromBytes == 0)
                {
                    continue;
                }
                var idString = idFromBytes.ToString("X8");
                // Pads to an even number of hex digits, so 0xABC becomes "0ABC" and each byte
                // shows as two digits.
                var idAddLeadingZerosIfNeededList = (idString.Length % 2 == 0 ? "" : "0") + idString;
                listOfIds.Add(idAddLeadingZerosIfNeededList);
            }
            return listOfIds;
        }

        /// <summary>
        /// Removals are collected first and applied after additions, because removing while
        /// enumerating the collection would invalidate the enumerator.
        /// </summary>
        private void UpdateSensorsModel(ICollection<string> ids)
        {
            var lstAssignableSensorsToDelete = new List<AssignableSensor>();
            foreach (var sensor in _llsItems.AssignableSensors)
            {
                // The "0" entry and entries that are not selectable are never removed, whatever
                // the device reports.
                if (sensor.Id.Equals("0", StringComparison.Ordinal) || ids.Contains(sensor.Id) || !sensor.IsSelectable)
                {
                    continue;
                }
                Log.DebugFormat("Received ids do not contain: {0}", sensor.Id);
                lstAssignableSensorsToDelete.Add(sensor);
            }
            
            foreach (var id in ids)
            {
                var assignableSensor = _llsItems.AssignableSensors.FirstOrDefault(x => x.Id == id);

                if (assignableSensor != null)
                {
                    continue;
                }
                Log.DebugFormat("New lls id arrived: {0}", id);
                _llsItems.AssignableSensors.Add(new AssignableSensor(id, true, true));
            }

            foreach (var sensor in lstAssignableSensorsToDelete)
            {
                Log.DebugFormat("Removing lls id: {0}", sensor.Id);
                _llsItems.AssignableSensors.Remove(sensor);
            }
        }

        public override void OnChangeCleanup()
        {
            // Null before the first scan has started; cancelling lets the next OnChangedInit start
            // a fresh loop.
            _cancellationTokenSource?.Cancel();
        }

        #endregion PublicMethods
    }
}

/*
 * Keeps the shared assignable sensors collection in step with the Dallas temperature sensors the
 * connected device reports. When the view is initialised for a device that is not offline and
 * whose status protocol or hardware features include Dallas sensors, it starts a background
 * polling loop tied to its own cancellation source; OnChangeCleanup cancels that source. Each pass
 * reads the raw id bytes, turns each non-zero 8-byte block into a hex string, adds ids not yet
 * listed and removes selectable entries that are no longer reported. CreateControls builds the
 * view's controls from the configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Configuration.Generator;
using Configuration.Generator.Shared.XmlModels;
using NORBETRA.Configurator.AssignableSensors.CustomControl;
using NORBETRA.Configurator.Container;
using log4net;
using Jalterex.Functional;
using UI.Core;
using UI.Core.Conventions;
using UI.Core.Device;
using UI.Core.Factory;
using UI.Core.Factory.Controls;
using UI.Core.Helpers.Enums;
using UI.Core.Interfaces;
using Unity;

namespace NORBETRA.Configurator.Dallas
{
    public class DallasViewModel : ConfigurableViewModelAbstract<DallasConfiguration, DallasModel>
    {
        private readonly CurrentDevice _currentDevice = ResourceLocator.Find<CurrentDevice>("CurrentDevice", false);
        private readonly CommandExecutor _commandExecutor = ResourceLocator.Find<CommandExecutor>("CommandExecutor", false);
        private readonly AssignableSensorsCollection _assignableSensors;
        private readonly IConfigurationProvider _configurationProvider = DependencyFactory.Container.Resolve<IConfigurationProvider>();
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Null or cancelled means no loop is running; while it is live, repeated OnChangedInit
        /// calls do not start a second loop.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        public sealed override DallasModel Model { get; set; }

        public DallasViewModel()
        {
            _assignableSensors = ResourceLocator.Find<AssignableSensorsCollection>("AssignableSensorsCollection", false);
            Model = new DallasModel();
        }

        public Result CreateControls(DallasConfiguration configuration)
        {
            Model.Controls = configuration.UiControls.GenerateControls(_configurationProvider);
            return Result.Ok();
        }

        public override void OnChangedInit()
        {
            // An offline configuration has no device to poll.
            if (_currentDevice.ConfigurationType == ConfigurationType.Offline)
            {
                return;
            }

            if (!_currentDevice.StatusProtocolFeatures.HasFlag(StatusProtocolFeatures.DallasTemperatureSensors) &&
                !_currentDevice.FwHwFeatures.HasFeature(HwFeatures.DallasTemperatureSensors))
            {
                return;
            }

            if (_cancellationTokenSource == null || _cancellationTokenSource.IsCancellationRequested)
            {
                _cancellationTokenSource = new CancellationTokenSource();
                // Started without await, so OnChangedInit returns at once while the loop runs on.
                InfiniteScan(_cancellationTokenSource.Token);
            }
        }

        public override async Task InfiniteScan(CancellationToken cancellationToken)
        {
            // This first pause is outside the try below, so a cancel here ends the method with the
            // cancellation exception.
            await TaskEx.Delay(1000, cancellationToken);
            while (!cancellationToken.IsCancellationRequested)
            {
                var result = await ManageDallasTemperatureSensorsIds(cancellationToken);
                // The failure is already logged inside ManageDallasTemperatureSensorsIds; the loop
                // just retries after two seconds instead of one.
                if (result.IsFailure)
                {
                    await TaskEx.Delay(2000, cancellationToken);
                    continue;
                }

                // A cancel during this pause is caught and ends the loop without an exception.
                try
                {
                    await TaskEx.Delay(1000, cancellationToken);
                }
                catch (Exception)
                {
                    break;
                }
            }
        }

        private async Task<Result> ManageDallasTemperatureSensorsIds(CancellationToken cancellationToken)
        {
            var resultSensorIdList = await _commandExecutor.GetSenorsIds(SensorType.DallasTemperature, cancellationToken);

            if (resultSensorIdList.IsFailure)
            {
                Log.ErrorFormat("Failed to get Dallas Temperature sensors' ids. {0}", resultSensorIdList.Error);
                return Result.Fail("Failed to get Dallas Temeprature sensors' ids");
            }

            var idStringsList = GetListOfDallasTemperatureSensorsIdsFromBytes(resultSensorIdList.Value);

            Log.DebugFormat("Got {0} Dallas Temperature sensors ids", idStringsList.Count);

            UpdateSensorsModel(idStringsList);

            return Result.Ok();
        }

        private List<string> GetListOfDallasTemperatureSensorsIdsFromBytes(byte[] sensorsIdsBytes)
        {
            List<string> idStringsList = new List<string>();
            // Each id takes 8 bytes and any leftover bytes are ignored: 20 bytes give 2 ids, and
            // the last 4 bytes are dropped.
            int sensorsCount = sensorsIdsBytes.Length / 8;
            for (int i = 1; i <= sensorsCount; ++i)
            {
                byte[] idBytesList = new byte[8];
                Array.Copy(sensorsIdsBytes, (i - 1) * 8, idBytesList, 0, 8);
                // BitConverter reads in platform byte order; on a little-endian platform the
                // reversal makes the first received byte the most significant.
                Array.Reverse(idBytesList);
                long currentSensorId = BitConverter.ToInt64(idBytesList, 0);
                // An all-zero block is skipped, so it never becomes an id.
                if (currentSensorId == 0)
                {
                    continue;
                }

                var idStr = currentSensorId.ToString("X8");
                // X8 pads to at least eight digits but longer values keep their length; a leading
                // zero keeps the length even, e.g. 0x123456789 gives "123456789", which becomes
                // "0123456789".
                string convertedId = (idStr.Length % 2 == 0 ? "" : "0") + idStr;
                idStringsList.Add(convertedId);
            }

            return idStringsList;
        }

        /// <summary>
        /// Removals are collected during the first loop and applied last, because removing from a
        /// collection while enumerating it throws; entries with id "0" and entries that are not
        /// selectable are never removed.
        /// </summary>
        private void UpdateSensorsModel(ICollection<string> ids)
        {
            List<AssignableSensor> toBeRemoved = new List<AssignableSensor>();
            foreach (var item in _assignableSensors.AssignableSensors)
            {
                if (item.Id.Equals("0", StringComparison.Ordinal))
                    continue;

                if (!ids.Contains(item.Id) && item.IsSelectable)
                {
                    Log.DebugFormat("Received ids do not contain: {0}", item.Id);
                    toBeRemoved.Add(item);
                }
            }

            foreach (var id in ids)
            {
                // An id that appears twice in the input is added only once, since the second
                // lookup finds the entry just added.
                if (_assignableSensors.AssignableSensors.FirstOrDefault(x => x.Id == id) == null)
                {
                    Log.DebugFormat("New lls id arrived: {0}", id);
                    _assignableSensors.AssignableSensors.Add(new AssignableSensor(id, true, true));
                }
            }

            foreach (var sensor in toBeRemoved)
            {
                Log.DebugFormat("Removing lls id: {0}", sensor.Id);
                _assignableSensors.AssignableSensors.Remove(sensor);
            }
        }

        public override void OnChangeCleanup()
        {
            // The source is cancelled but kept, which lets the next OnChangedInit see
            // IsCancellationRequested and start a fresh loop.
            _cancellationTokenSource?.Cancel();
        }
    }
}

/*
 * Runs the iButton log scenario page. OnInit decides from the device's features whether the logged
 * id list is shown. InfiniteScan polls the device for login ids every ScanInterval milliseconds
 * and publishes them into the model. CreateControls builds the page's controls from its
 * configuration.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Configuration.Generator;
using Configuration.Generator.Shared.XmlModels;
using NORBETRA.Configurator.Container;
using log4net;
using Jalterex.Functional;
using UI.Core;
using UI.Core.Conventions;
using UI.Core.Device;
using UI.Core.Factory.Controls;
using UI.Core.Interfaces;
using Unity;

namespace NORBETRA.Configurator.IButtonLogScenario
{
    public class IbuttonLogScenarioViewModel : ConfigurableViewModelAbstract<IbuttonLogScenarioConfiguration, IbuttonLogScenarioModel>
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(IbuttonLogScenarioViewModel));
        private readonly ICommunication _commandExecutor;
        private readonly CurrentDevice _currentDevice;
        private readonly IConfigurationProvider _configurationProvider = DependencyFactory.Container.Resolve<IConfigurationProvider>();
        private bool _isLoggedIdListVisible;

        public override IbuttonLogScenarioModel Model { get; set; }
        public override bool HaveInfiniteTask => true;
        /// <summary>
        /// Delay between polls in milliseconds, used after both successful and failed fetches.
        /// </summary>
        public int ScanInterval { get; set; } = 5000;
        public bool IsLoggedIdListVisible
        {
            get => _isLoggedIdListVisible;
            set => SetProperty(ref _isLoggedIdListVisible, value);
        }

        public IbuttonLogScenarioViewModel(ICommunication commandExecutor, CurrentDevice currentDevice)
        {
            _commandExecutor = commandExecutor;
            _currentDevice = currentDevice;
            Model = new IbuttonLogScenarioModel();
        }

        public override void OnInit()
        {
            var hasLogInListSupported = _currentDevice.StatusProtocolFeatures.HasFlag(StatusProtocolFeatures.LogInList);
            var hasHardwareFeature = _currentDevice.FwHwFeatures.HasFeature(HwFeatures.HARDWARE_FEATURE_BUTTON_LOG_DETAILED_SCENARIO);

            // Both the status protocol flag and the hardware feature are required; missing either
            // hides the id list.
            if (!hasHardwareFeature || !hasLogInListSupported)
            {
                Log.Warn("Device has a IbuttonLogScenarioConfiguration but doesnt have a one of the features. Id list visibility disabled.");
                Log.Warn($"Status protocol feature {StatusProtocolFeatures.LogInList} - {hasLogInListSupported}; Cfg feature ({HwFeatures.HARDWARE_FEATURE_BUTTON_LOG_DETAILED_SCENARIO}) - {hasHardwareFeature}.");
                Log.Warn($"Status protocol value: {_currentDevice.StatusProtocolFeatures}, Hardware feature value:");

                IsLoggedIdListVisible = false;
                return;
            }

            IsLoggedIdListVisible = true;
        }

        public override async Task InfiniteScan(CancellationToken cancellationToken)
        {
            // Cancellation ends the loop, and a cancelled Task.Delay ends it with an
            // OperationCanceledException.
            while (!cancellationToken.IsCancellationRequested)
            {
                var loginIdsResult = await _commandExecutor.GetLoginIds(cancellationToken);

                if (loginIdsResult.IsFailure)
                {
                    Log.Warn($"Could not fetch LogIn ids. {loginIdsResult.Error}");
                    // Waits the same interval before retrying, so a failing device is not polled
                    // in a tight loop.
                    await Task.Delay(ScanInterval, cancellationToken).ConfigureAwait(false);
                    continue;
                }

                var idsList = loginIdsResult.Value.ToList();
                var idsDictionary = new Dictionary<int, ulong>();

                // Numbers ids from 1 in the order received; for example, three ids give keys 1, 2
                // and 3.
                for (var i = 0; i < idsList.Count; i++)
                {
                    idsDictionary.Add(i + 1, idsList[i]);
                }

                // Assigns a fresh dictionary each time rather than editing the existing one.
                Model.LogInIds = idsDictionary;

                Log.Info($"Delaying LogInIds scan for {ScanInterval} ms.");
                await Task.Delay(ScanInterval, cancellationToken).ConfigureAwait(false);
            }
        }

        public Result CreateControls(IbuttonLogScenarioConfiguration configuration)
        {
            Model.Controls = configuration.UiControls.GenerateControls(_configurationProvider);
            // Returns Ok regardless of the controls generated.
            return Result.Ok();
        }
    }
}

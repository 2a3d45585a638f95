using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Configuration.Generator;
using NORBETRA.Configurator.Branding;
using NORBETRA.Configurator.Container;
using SerialPortWrapper;
using UI.Core;
using UI.Core.Device;
using UI.Core.Device.Simulation;
using Unity;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace NORBETRA.Configurator.Tests
{
    /// <summary>
    /// Starts the program's parts as App.OnStartup does, less WPF (the brand's families and the
    /// configuration provider), and plugs in a fresh simulated NB920 device for each test.
    /// </summary>
    internal static class TestDevice
    {
        public const string Port = "COM7";

        static TestDevice()
        {
            DependencyFactory.Container.Resolve<IApplyBrand>().SetConfigurationsSettings();
            DependencyFactory.SetupConfigurationProvider();
            Provider.InitializeExistingConfigurations();
        }

        public static IConfigurationProvider Provider => DependencyFactory.Container.Resolve<IConfigurationProvider>();

        public static CurrentDevice CurrentDevice => ResourceLocator.Find<CurrentDevice>("CurrentDevice");

        public static CommandExecutor Executor => ResourceLocator.Find<CommandExecutor>("CommandExecutor");

        /// <summary>A new NB920 device on <see cref="Port"/>, with a new CurrentDevice and CommandExecutor registered.</summary>
        public static SimulatedDevice Plug(bool plugged = true)
        {
            var device = new SimulatedDevice { HwVersion = "NB920", FirmwareVersion = "1.0.0", ConfigurationVersion = "1.0.0", Imei = "350000000000001", FmType = "NORBETRA920" };
            SimulatedDevice.Default = device;
            ResourceLocator.Register("CurrentDevice", new CurrentDevice());
            ResourceLocator.Register("CommandExecutor", new CommandExecutor { Device = device });
            if (plugged)
            {
                device.Plug(Port, ConnectionType.Com);
            }
            return device;
        }

        /// <summary>Connects the plugged device as the wizard does: its info, the spec that fits it made current, then a session.</summary>
        public static async Task ConnectAsync()
        {
            DeviceInfo info = (await Executor.OnGetDeviceInfoFromPort(Port, ConnectionType.Com)).Value;
            var version = Provider.GetSupportedConfigurationVersion(info.ConfigurationVersion, info.HwVersion, info.SpecId).Value;
            Provider.SetCurrentConfigurationByIdentity(version.Identity, info.FwHwFeatures, info.HardwareInfo);
            CurrentDevice.InitializeOnline(ConnectedDevice.Create(Port, ConnectionType.Com, info, version));
            Assert.True((await Executor.OnConnectAsyncCommand(CancellationToken.None, false)).IsSuccess);
        }

        /// <summary>Makes the base NB920 spec the current configuration, with no device behind it.</summary>
        public static void SelectBaseConfiguration()
        {
            var version = Provider.GetSupportedConfigurationVersion("1.0.0", "NB920", 1).Value;
            Provider.SetCurrentConfigurationByIdentity(version.Identity, null, null);
        }

        /// <summary>Sets a get-only auto-property through its backing field.</summary>
        public static void Set(object target, string property, object value) =>
            target.GetType().GetField($"<{property}>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

        /// <summary>
        /// Registers the program's shell, which can't be built here (its wizard makes WPF collection views),
        /// holding only the given view models.
        /// </summary>
        public static ViewModelLocator RegisterLocator(params (string Property, object ViewModel)[] viewModels)
        {
            var locator = (ViewModelLocator)RuntimeHelpers.GetUninitializedObject(typeof(ViewModelLocator));
            foreach (var (property, viewModel) in viewModels)
            {
                Set(locator, property, viewModel);
            }
            ResourceLocator.Register(nameof(ViewModelLocator), locator);
            return locator;
        }
    }
}

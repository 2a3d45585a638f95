using Configuration.Generator;
using NORBETRA.Configurator.Branding;
using NORBETRA.Configurator.Container;
using SerialPortWrapper;
using UI.Core;
using UI.Core.Device;
using UI.Core.Device.Simulation;
using Unity;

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
    }
}

/*
 * Builds one process-wide Unity container inside a static constructor, which runs once before the
 * first use of Container or SetupConfigurationProvider. It registers branding, the configuration
 * generator pipeline, device status mappers, application services and presets, then the validator
 * types through RegisterValidator. Types registered with RegisterType get a new instance on each
 * resolve, except the variation inheritor, while RegisterSingleton entries share one instance.
 * IConfigurationProvider is not registered here; SetupConfigurationProvider must run before that
 * interface can be resolved.
 */
using Configuration.Generator;
using Configuration.Generator.Factories;
using Configuration.Generator.Families;
using Configuration.Generator.Interpreters;
using Configuration.Generator.Shared;
using Configuration.Generator.Shared.Filters;
using Configuration.Generator.Shared.Mappers;
using Configuration.Generator.Shared.Services;
using Configuration.Generator.Validation;
using ConfigurationParser;
using NORBETRA.Configurator.Branding;
using NORBETRA.Configurator.DeviceInternalStatuses;
using NORBETRA.Configurator.DeviceInternalStatuses.Beacons;
using NORBETRA.Configurator.DeviceInternalStatuses.ResponseMappers;
using NORBETRA.Configurator.DeviceInternalStatuses.ResponseMappers.Interfaces;
using NORBETRA.Configurator.DynamicTable.Presets;
using NORBETRA.Configurator.Services;
using NORBETRA.Configurator.Startup;
using Unity;
using Unity.Lifetime;
using UI.Core.Communication.Events.Notification;
using UI.Core.Controls.Dependencies;

namespace NORBETRA.Configurator.Container
{
	internal static class DependencyFactory
	{
		public static IUnityContainer Container { get; }

		static DependencyFactory()
		{
            Container = new UnityContainer();
            // IExtensionsService is registered before ApplyBrand is resolved, so ApplyBrand's
            // constructor can receive it if it depends on it.
            Container.RegisterSingleton<IExtensionsService, ExtensionsService>();

            #region Branding

            // ApplyBrand is resolved as a concrete type. The same object is then registered under
            // both IApplyBrand and IConfigurationSettings, so both interfaces return this one
            // instance.
            var applyBrand = Container.Resolve<ApplyBrand>();
            Container.RegisterInstance<IApplyBrand>(applyBrand);
            Container.RegisterInstance<IConfigurationSettings>(applyBrand);
            #endregion


            // Configuration Generator Register
            #region Common dependencies
            Container.RegisterType<IHardwareConfigurationProvider, HardwareConfigurationProvider>();
            #endregion
            #region Generator

            // ContainerControlledLifetimeManager keeps the first resolved instance for the
            // container's lifetime. The other generator registrations below have no lifetime
            // manager and are created anew on each resolve.
            Container.RegisterType<IConfigurationVariationInheritor, ConfigurationVariationInheritor>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IConfigurationFilter, ConfigurationFilter>();
            Container.RegisterType<IConfigurationMapper, ConfigurationMapper>();
            Container.RegisterType<IConfigurationVariationGenerator, ConfigurationVariationGenerator>();
            Container.RegisterType<IConfigurationFormatter, ConfigurationFormatter>();
            // The global:: prefix selects the generator's ConfigurationParser class, because the
            // name ConfigurationParser also refers to an imported namespace.
            Container.RegisterType<IConfigurationParser, global::Configuration.Generator.ConfigurationParser>();
            Container.RegisterType<IConfigurationCompiler, ConfigurationCompiler>();
            Container.RegisterType<IXElementParser, XElementParser>();
            Container.RegisterType<ISpecFactory, SpecFactory>();
            Container.RegisterType<IHardwareFactory, HardwareFactory>();
            Container.RegisterType<ISoftwareFactory, SoftwareFactory>();
            Container.RegisterType<IBaseExtensionFactory, BaseExtensionFactory>();
            Container.RegisterType<IConfigurationValidation, ConfigurationValidation>();
            Container.RegisterType<IHardwareVersionInterpreter, HardwareVersionInterpreter>();
            Container.RegisterType<IConfigurationFamilyCreator, ConfigurationFamilyCreator>();
            #endregion
            
            // Each of the mappers and the beacon parser is a singleton, so every consumer shares
            // the same instance and any state it holds.
            Container.RegisterSingleton<IStatusMapper, StatusMapper>();
            Container.RegisterSingleton<IInternalStatusesMapper, InternalStatusesMapper>();
            Container.RegisterSingleton<ISocketsMapper, SocketsMapper>();
            Container.RegisterSingleton<IDoutsMapper, DoutsMapper>();
            Container.RegisterSingleton<IBeaconsMapper, BeaconsMapper>();
            Container.RegisterSingleton <IBeaconParser, BeaconParser>();

            Container.RegisterSingleton<IIoStatusesMapper, IoStatusesMapper>();
            Container.RegisterSingleton<IIoStatusesTypeValidator, IoStatusesTypeValidator>();

            Container.RegisterSingleton<IOpenConfiguration, OpenConfiguration>();
            Container.RegisterSingleton<IDriverService, DriverService>();

            Container.RegisterSingleton<IAwaitableCallBackNotification, AwaitableCallBackNotification>();
            Container.RegisterSingleton<IVisibilityDependence, VisibilityDependence>();

			#region Presets

			Container.RegisterSingleton<IPresetManager, PresetManager>();

			#endregion

            // The validator registrations also run inside the static constructor, after all the
            // other registrations.
            RegisterValidator();
        }

        /// <summary>
        /// The container resolves ConfigurationProviderFactory and injects its dependencies. The
        /// provider returned by Create is then registered as a shared instance. Calling this method
        /// again replaces the earlier registration with a newly created provider.
        /// </summary>
        public static void SetupConfigurationProvider()
        {
            var configurationProvider = Container.Resolve<ConfigurationProviderFactory>().Create();
            Container.RegisterInstance<IConfigurationProvider>(configurationProvider);
        }

        /// <summary>
        /// Registers the report writer, validator and directory runner as singletons.
        /// </summary>
        private static void RegisterValidator()
        {
            #region Configuration Validator

            Container.RegisterSingleton<IReportWriter, ReportWriter>();
            Container.RegisterSingleton<IValidator, Validator>();
            Container.RegisterSingleton<IDirectoryRunner, DirectoryRunner>();

            #endregion
        }
    }
}

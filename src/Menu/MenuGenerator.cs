/*
 * Lazily builds the navigation menu from the provided configuration: a Status item, a Security
 * item chosen by online or offline mode, then one item per generated view ordered by Id. Each item
 * is backed by a view model whose CreateControls must succeed. Views are dispatched by
 * configuration type to a dedicated view model, with GeneratedViewModel as the fallback. Because
 * the method is an iterator, nothing runs until enumeration starts, and the closing rule
 * assignment and commit run only once the caller has enumerated every item. The current device,
 * configuration provider and visibility dependence are resolved when the generator is constructed.
 */
using System.Collections.Generic;
using System.Windows;
using Configuration.Generator;
using Configuration.Generator.Shared.XmlModels;
using NORBETRA.Configurator.Bluetooth;
using NORBETRA.Configurator.Bluetooth40;
using NORBETRA.Configurator.Container;
using NORBETRA.Configurator.Dallas;
using NORBETRA.Configurator.DeviceInternalStatuses;
using NORBETRA.Configurator.Generated;
using NORBETRA.Configurator.Geofencing;
using NORBETRA.Configurator.IButtonLogScenario;
using NORBETRA.Configurator.IO;
using NORBETRA.Configurator.Rs232Rs485;
using Unity;
using Unity.Resolution;
using UI.Core;
using UI.Core.Conventions;
using UI.Core.Controls;
using UI.Core.Controls.Dependencies;
using UI.Core.Device;
using UI.Core.EventMessenger;
using UI.Core.Factory;

namespace NORBETRA.Configurator.Menu
{
    public sealed class MenuGenerator
    {
        /// <summary>
        /// Looked up once per generator; online or offline mode and the device features drive the
        /// visibility choices below.
        /// </summary>
        private readonly CurrentDevice _currentDevice = ResourceLocator.Find<CurrentDevice>("CurrentDevice");
        private readonly IConfigurationProvider _configurationProvider = DependencyFactory.Container.Resolve<IConfigurationProvider>();
        private readonly IVisibilityDependence _visibilityDependence = DependencyFactory.Container.Resolve<IVisibilityDependence>();

        public IEnumerable<MenuItem> GenerateConfiguration()
        {
            // A failed provider yields an empty menu and also skips the rule assignment at the
            // end.
            var result = _configurationProvider.Provide();
            if (result.IsFailure)
            {
                yield break;
            }

            var config = result.Value;

            var deviceInternalStatus = new DeviceInternalStatusesViewModel();
            // The lock view model is attached only in online mode when the configuration has a
            // lock section; otherwise the status view model has none.
            if (_currentDevice.ConfigurationType == ConfigurationType.Online && config.TstLockConfiguration != null)
            {
                deviceInternalStatus.Tst100LockViewModel = new DeviceInternalStatuses.TabControl.Tst100Lock.Tst100LockViewModel(config.TstLockConfiguration);
            }
            // Status is always yielded, but it is visible only online when the device supports
            // statuses; offline it is Hidden.
            var menuItem = new MenuItem("Status", deviceInternalStatus, _currentDevice.ConfigurationType == ConfigurationType.Online &&
                                                                        _currentDevice.DeviceFeatures.Statuses()
                ? Visibility.Visible
                : Visibility.Hidden, DependOn.Device);
            yield return menuItem;

            if (_currentDevice.ConfigurationType == ConfigurationType.Online)
            {
                // Inside this branch the mode is always online, so the item is always Visible.
                var securityMenuItem = new MenuItem("Security", new Security.SecurityViewModel(),
                    _currentDevice.ConfigurationType == ConfigurationType.Online ? Visibility.Visible : Visibility.Hidden, DependOn.Device);
                yield return securityMenuItem;
            }
            else if (config.Keyword != null)
            {
                // Offline, a Security item appears only when the configuration has a keyword and
                // its controls build successfully.
                var offlineSecurity = new SecurityOffline.OfflineSecurityViewModel();
                var offlineSecurityResult = offlineSecurity.CreateControls(config.Keyword);
                if (offlineSecurityResult.IsSuccess)
                {
                    // The offline item depends on the configuration rather than the device, unlike
                    // the online Security item.
                    var securityMenuItem = new MenuItem("Security", offlineSecurity, Visibility.Visible, DependOn.Configuration);
                    yield return securityMenuItem;
                }
            }

            var list = config.GeneratedViewsList;
            // Sorts the configuration's own list in place by Id, so the menu follows Id order;
            // List.Sort is unstable, so views with equal Ids may come in any order.
            list.Sort((a, b) => a.Id.CompareTo(b.Id));

            // Each known configuration type gets its own view model and ends with continue. A view
            // whose CreateControls fails is left out of the menu rather than stopping generation.
            foreach (ViewConfigurationBase item in list)
            {
                // The as casts test types in a fixed order, so a configuration that matches
                // several checks is handled by the first one.
                var scenarioInfo = item as IbuttonLogScenarioConfiguration;
                if (scenarioInfo != null)
                {
                    // Resolved through the container with overrides whose names must match the
                    // view model's constructor parameters.
                    var iButtonLogScenario = DependencyFactory.Container.Resolve<IbuttonLogScenarioViewModel>(
                        new ParameterOverride("commandExecutor", ResourceLocator.Find<CommandExecutor>("CommandExecutor")),
                        new ParameterOverride("currentDevice", ResourceLocator.Find<CurrentDevice>("CurrentDevice")));
                    var scenarioResult = iButtonLogScenario.CreateControls(scenarioInfo);
                    if (scenarioResult.IsSuccess)
                    {
                        var iButtonLogScenarioMenuItem = new MenuItem(scenarioInfo.Name, iButtonLogScenario, Visibility.Visible, DependOn.Configuration);
                        _visibilityDependence.OnMenuItem(scenarioInfo, iButtonLogScenarioMenuItem);
                        yield return iButtonLogScenarioMenuItem;
                    }
                    continue;
                }
                var geofencingInfo = item as GeofencingConfiguration;
                if (geofencingInfo != null)
                {
                    var geofencing = new GeofencingViewModel();
                    var geofencingResult = geofencing.CreateControls(geofencingInfo);
                    if (geofencingResult.IsSuccess)
                    {
                        var geofencingMenuItem = new MenuItem(geofencingInfo.Name, geofencing, Visibility.Visible, DependOn.Configuration);
                        _visibilityDependence.OnMenuItem(geofencingInfo, geofencingMenuItem);
                        yield return geofencingMenuItem;
                    }
                    continue;
                }
                var bluetoothInfo = item as BluetoothConfiguration;
                if (bluetoothInfo != null)
                {
                    var bluetooth = new BluetoothViewModel();
                    var bluetoothResult = bluetooth.CreateControls(bluetoothInfo);
                    if (bluetoothResult.IsSuccess)
                    {
                        var bluetoothMenuItem = new MenuItem(bluetoothInfo.Name, bluetooth, Visibility.Visible, DependOn.Configuration);
                        _visibilityDependence.OnMenuItem(bluetoothInfo, bluetoothMenuItem);
                        yield return bluetoothMenuItem;
                    }
                    continue;
                }
                var bluetooth40Info = item as Bluetooth40Configuration;
                if (bluetooth40Info != null)
                {
                    var bluetooth40 = new Bluetooth40ViewModel();
                    var bluetooth40Result = bluetooth40.CreateControls(bluetooth40Info);
                    if (bluetooth40Result.IsSuccess)
                    {
                        // Unlike the other views, this one depends on the device: it is visible
                        // offline, and online only when the device's FwHwFeatures include
                        // Bluetooth40.
                        var bluetooth40MenuItem = new MenuItem(bluetooth40Info.Name, bluetooth40, _currentDevice.ConfigurationType == ConfigurationType.Offline || 
                        _currentDevice.FwHwFeatures.HasFeature(HwFeatures.Bluetooth40) ? Visibility.Visible : Visibility.Hidden, DependOn.Device);
                        _visibilityDependence.OnMenuItem(bluetooth40Info, bluetooth40MenuItem);
                        yield return bluetooth40MenuItem;
                    }
                    continue;
                }
                var ioInfo = item as IoConfiguration;
                if (ioInfo != null)
                {
                    var io = new IoViewModel();
                    var ioResult = io.CreateControls(ioInfo);
                    if (ioResult.IsSuccess)
                    {
                        // The IO view takes its initial visibility from the configuration's
                        // Visible flag instead of always showing.
                        var ioMenuItem = new MenuItem(ioInfo.Name, io, ioInfo.Visible ? Visibility.Visible : Visibility.Hidden, DependOn.Configuration);
                        _visibilityDependence.OnMenuItem(ioInfo, ioMenuItem);
                        yield return ioMenuItem;
                    }
                    continue;
                }
                var dallasInfo = item as DallasConfiguration;
                if (dallasInfo != null)
                {
                    var dallas = new DallasViewModel();
                    var dallasResult = dallas.CreateControls(dallasInfo);
                    if (dallasResult.IsSuccess)
                    {
                        var dallasMenuItem = new MenuItem(dallasInfo.Name, dallas, Visibility.Visible, DependOn.Configuration);
                        _visibilityDependence.OnMenuItem(dallasInfo, dallasMenuItem);
                        yield return dallasMenuItem;
                    }
                    continue;
                }
                var rs = item as Rs232Rs485Configuration;
                if (rs != null)
                {
                    var rs232Rs485 = new Rs232Rs485ViewModel();
                    var rs232Rs485Result = rs232Rs485.CreateControls(rs);
                    if (rs232Rs485Result.IsSuccess)
                    {
                        var rs232Rs485MenuItem = new MenuItem(rs.Name, rs232Rs485, Visibility.Visible, DependOn.Configuration);
                        _visibilityDependence.OnMenuItem(rs, rs232Rs485MenuItem);
                        yield return rs232Rs485MenuItem;
                    }
                    continue;
                }

                // Fallback for all other views: the item must be a ViewConfiguration and implement
                // IVisibilityConfiguration, or the casts throw during enumeration.
                var generatedViewModel = new GeneratedViewModel();
                // Unlike the dedicated view models, this one also receives the configuration
                // provider.
                var generatedResult = generatedViewModel.CreateControls((ViewConfiguration)item, _configurationProvider);
                if (generatedResult.IsSuccess)
                {
                    var menu = new MenuItem(item.Name, generatedViewModel, Visibility.Visible, DependOn.Configuration);
                    _visibilityDependence.OnMenuItem((IVisibilityConfiguration)item, menu);

                    yield return menu;
                }
            }
            

            // Runs only after the last item is yielded, so a partial enumeration such as First()
            // never assigns rules or commits; RulesConfiguration must be non-null here.
            PropertyVault.Default.AssignRules(config.RulesConfiguration.Rules);
            PropertyVault.Default.CommitAll();
            Messenger.Instance.UnRegisterUnbinded();
        }
    }
}

/*
 * Holds the wizard's connected devices and offline configurations and gives filtered views of them
 * for binding. The connected devices feed two views of one collection, split by SpecId into base
 * devices and extended devices. Offline configuration groups are filtered by HardwareFilter, and
 * the two selected-configuration lists share one search filter driven by ConfigurationsFilter.
 * Setting either filter text schedules a view refresh through a DeferredAction with a 500 ms
 * delay. Refresh progress is kept per connection type and combined into one bindable flag.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Configuration.Generator;
using NORBETRA.Configurator.ConfiguratorWizard.Actions;
using SerialPortWrapper;
using Jalterex.Functional;
using Jalterex.WPF.Base;
using UI.Core.Device;

namespace NORBETRA.Configurator.ConfiguratorWizard
{
    public sealed class ConfiguratorWizardModel : Model
    {
        /// <summary>
        /// Created on the first HardwareFilter set and then reused; it runs
        /// UpdateConfigurationsView.
        /// </summary>
        private DeferredAction _configurationsDelayedAction;
        private string _configurationsFilter;
        private ICollectionView _connectedBaseDevicesView;
        private CollectionViewSource _connectedBaseDevicesViewSource;
        private ObservableCollection<ConnectedDevice> _connectedDevices;
        private ICollectionView _connectedExtendedDevicesView;
        private CollectionViewSource _connectedExtendedDevicesViewSource;
        private string _hardwareFilter;
        private ICollectionView _offlineConfigurationsView;
        /// <summary>
        /// Created on the first ConfigurationsFilter set and then reused; it runs
        /// UpdateSelectedConfigurationsViews.
        /// </summary>
        private DeferredAction _selectedConfigurationsDelayedAction;
        private ICollectionView _selectedOfflineConfigurationsView;
        private ICollectionView _selectedSpecIdOfflineConfigurationsView;
        private bool _showRefreshProgress;
        /// <summary>
        /// Per-connection-type progress flags that SetShowRefreshProgress ORs into
        /// ShowRefreshProgress.
        /// </summary>
        private bool _showRefreshProgressForBlueTooth;
        private bool _showRefreshProgressForCom;
        public ConfiguratorWizardModel()
        {
            ConnectedDevices = new ObservableCollection<ConnectedDevice>();
            // Each CollectionViewSource gives its own view of ConnectedDevices, so the base and
            // extended filters act independently on the same items.
            ConnectedBaseDevicesViewSource = new CollectionViewSource
            {
                Source = ConnectedDevices
            };
            ConnectedBaseDevicesView = ConnectedBaseDevicesViewSource.View;
            ConnectedBaseDevicesView.Filter = OnFilterBaseDevices;

            ConnectedExtendedDevicesViewSource = new CollectionViewSource
            {
                Source = ConnectedDevices
            };
            ConnectedExtendedDevicesView = ConnectedExtendedDevicesViewSource.View;
            ConnectedExtendedDevicesView.Filter = OnFilterExtendedDevices;

            OfflineConfigurations = new ObservableCollection<OfflineConfigurationGroup>();

            // GetDefaultView returns the collection's shared default view, so this filter also
            // applies to any control bound directly to OfflineConfigurations.
            OfflineConfigurationsView = CollectionViewSource.GetDefaultView(OfflineConfigurations);
            OfflineConfigurationsView.Filter = OnFilterHardware;

            SelectedOfflineConfigurations = new ObservableCollection<ExistingConfigurationVersion>();
            SelectedOfflineConfigurationsView = CollectionViewSource.GetDefaultView(SelectedOfflineConfigurations);
            // Both selected lists use the same predicate and are refreshed together, so one search
            // text filters both.
            SelectedOfflineConfigurationsView.Filter = OnFilterSelectedConfigurations;

            SelectedOfflineSpecIdConfigurations = new ObservableCollection<ExistingConfigurationVersion>();
            SelectedSpecIdOfflineConfigurationsView = CollectionViewSource.GetDefaultView(SelectedOfflineSpecIdConfigurations);
            SelectedSpecIdOfflineConfigurationsView.Filter = OnFilterSelectedConfigurations;
        }

        /// <summary>
        /// The two view sources take this collection only in the constructor.
        /// </summary>
        public ObservableCollection<ConnectedDevice> ConnectedDevices
        {
            get { return _connectedDevices; }
            set { SetProperty(ref _connectedDevices, value); }
        }

        public ICollectionView ConnectedBaseDevicesView
        {
            get { return _connectedBaseDevicesView; }
            set { SetProperty(ref _connectedBaseDevicesView, value); }
        }

        public ICollectionView ConnectedExtendedDevicesView
        {
            get { return _connectedExtendedDevicesView; }
            set { SetProperty(ref _connectedExtendedDevicesView, value); }
        }

        public CollectionViewSource ConnectedBaseDevicesViewSource
        {
            get { return _connectedBaseDevicesViewSource; }
            set { SetProperty(ref _connectedBaseDevicesViewSource, value); }
        }

        private CollectionViewSource ConnectedExtendedDevicesViewSource
        {
            get { return _connectedExtendedDevicesViewSource; }
            set { SetProperty(ref _connectedExtendedDevicesViewSource, value); }
        }

        public ObservableCollection<OfflineConfigurationGroup> OfflineConfigurations { get; }

        public ICollectionView OfflineConfigurationsView
        {
            get { return _offlineConfigurationsView; }
            set { SetProperty(ref _offlineConfigurationsView, value); }
        }

        public ObservableCollection<ExistingConfigurationVersion> SelectedOfflineConfigurations { get; }
        public ICollectionView SelectedOfflineConfigurationsView
        {
            get
            {
                return _selectedOfflineConfigurationsView;
            }
            set { SetProperty(ref _selectedOfflineConfigurationsView, value); }
        }

        public ObservableCollection<ExistingConfigurationVersion> SelectedOfflineSpecIdConfigurations { get; }
        public ICollectionView SelectedSpecIdOfflineConfigurationsView
        {
            get
            {
                return _selectedSpecIdOfflineConfigurationsView;
            }
            set { SetProperty(ref _selectedSpecIdOfflineConfigurationsView, value); }
        }

        public bool ShowRefreshProgress
        {
            get { return _showRefreshProgress; }
            set
            {
                // Skips SetProperty when the value has not changed.
                if (_showRefreshProgress == value) return;
                SetProperty(ref _showRefreshProgress, value);
            }
        }

        public string ConfigurationsFilter
        {
            get { return _configurationsFilter; }
            set
            {
                SetProperty(ref _configurationsFilter, value);

                // Lazy creation keeps a single deferred action for all later edits.
                if (_selectedConfigurationsDelayedAction == null)
                {
                    _selectedConfigurationsDelayedAction = DeferredAction.Create(UpdateSelectedConfigurationsViews);
                }

                // The filter value is stored first, so the deferred refresh reads the latest text.
                _selectedConfigurationsDelayedAction.Defer(TimeSpan.FromMilliseconds(500));
            }
        }

        public string HardwareFilter
        {
            get { return _hardwareFilter; }
            set
            {
                SetProperty(ref _hardwareFilter, value);

                if (_configurationsDelayedAction == null)
                {
                    _configurationsDelayedAction = DeferredAction.Create(UpdateConfigurationsView);
                }

                _configurationsDelayedAction.Defer(TimeSpan.FromMilliseconds(500));
            }
        }

        /// <summary>
        /// Example: Com set true while BlueTooth is false gives ShowRefreshProgress true; setting
        /// Com back to false turns it off only if BlueTooth is still false.
        /// </summary>
        public void SetShowRefreshProgress(ConnectionType connectionType, bool value)
        {
            switch (connectionType)
            {
                case ConnectionType.Com:
                    _showRefreshProgressForCom = value;
                    break;
                case ConnectionType.BlueTooth:
                    _showRefreshProgressForBlueTooth = value;
                    break;
                default:
                    // Other connection types throw before any flag or ShowRefreshProgress changes.
                    throw new NotSupportedException($"Not supported connection type: {connectionType}");
            }

            ShowRefreshProgress = _showRefreshProgressForBlueTooth || _showRefreshProgressForCom;
        }

        public void UpdateConnectedDevices()
        {
            // Invoke runs the refreshes on the UI dispatcher and blocks the caller until they
            // finish; with no current application or dispatcher, nothing is refreshed.
            Application.Current?.Dispatcher?.Invoke(() =>
            {
                ConnectedBaseDevicesViewSource.View.Refresh();
                ConnectedExtendedDevicesViewSource.View.Refresh();
            });
        }

        /// <summary>
        /// Refresh re-runs OnFilterSelectedConfigurations on every item of both lists.
        /// </summary>
        private void UpdateSelectedConfigurationsViews()
        {
            _selectedOfflineConfigurationsView.Refresh();
            _selectedSpecIdOfflineConfigurationsView.Refresh();
        }

        private void UpdateConfigurationsView()
        {
            _offlineConfigurationsView.Refresh();
        }

        private bool OnFilterBaseDevices(object obj)
        {
            // Any device for which SpecId > 1 is false lands here, so each ConnectedDevice is in
            // exactly one of the two views; objects of other types are in neither.
            return obj is ConnectedDevice device && !(device.SpecId > 1);
        }

        private bool OnFilterExtendedDevices(object obj)
        {
            return obj is ConnectedDevice device && device.SpecId > 1;
        }


        /// <summary>
        /// Every space-separated term has to match. A term can match the software version prefix,
        /// the key name prefix (case-sensitive) or the start of any title word. A term raises the
        /// score once, however many places it matches, so the score reaches the term count only
        /// when every term matches.
        /// </summary>
        private bool OnFilterSelectedConfigurations(object obj)
        {
            // Null items never show, even with an empty filter.
            if (obj == null) return false;
            if (string.IsNullOrEmpty(ConfigurationsFilter)) return true;

            // A non-matching type gives null here; the HOME check below tolerates that through the
            // null-conditional.
            var configuration = obj as ExistingConfigurationVersion;

            // Entries whose hardware version is HOME always pass, whatever the search text.
            if (configuration?.HardwareVersion != null && configuration.HardwareVersion.Version.Equals("HOME",
                    StringComparison.InvariantCultureIgnoreCase))
                return true;

            int score = 0;
            // Empty terms from repeated spaces are dropped; a filter made only of spaces leaves
            // zero terms, so the score 0 equals the count 0 and every item passes.
            string[] criteria = ConfigurationsFilter.Split(' ').Where(x => !string.IsNullOrEmpty(x)).ToArray();
            string[] title = configuration.Title.Split(' ').Where(x => !string.IsNullOrEmpty(x)).ToArray();

            foreach (var criterion in criteria)
            {
                // A term that matches the software version prefix is counted and skips the other
                // checks, so it adds at most one to the score.
                if (configuration.SoftwareVersion.StartsWith(criterion,
                    StringComparison.InvariantCultureIgnoreCase))
                {
                    score++;
                    continue;
                }

                if (configuration.Key?.Name != null)
                {
                    // This StartsWith overload uses the current culture.
                    if (configuration.Key.Name.StartsWith(criterion))
                    {
                        score++;
                        continue;
                    }
                }

                if (title.Any(x => x.StartsWith(criterion,
                    StringComparison.InvariantCultureIgnoreCase)))
                {
                    score++;
                }
            }

            // Example: filter "2.1 pump" against SoftwareVersion "2.1.4" and Title "Pump
            // Controller": "2.1" matches the version and "pump" matches a title word, so the score
            // 2 equals 2 terms and the item passes.
            return score.Equals(criteria.Length);
        }

        /// <summary>
        /// Type holds a comma-separated list. An entry passes when any trimmed part contains the
        /// filter text as a case-insensitive substring. For example, Type "NORBETRA920, NORBETRA640" with the
        /// filter "640" passes.
        /// </summary>
        private bool OnFilterHardware(object obj)
        {
            // Because the empty-filter check comes before the type check, an empty filter lets any
            // non-null object through.
            if (obj == null) return false;
            if (string.IsNullOrEmpty(HardwareFilter)) return true;
            var configuration = obj as OfflineConfigurationGroup;
            if (configuration == null)
                return false;

            // A HOME group always passes, whatever the filter text.
            if (configuration.Type.Equals("HOME", StringComparison.InvariantCultureIgnoreCase))
                return true;

            // Whitespace-only parts are removed before trimming, so a part such as "  " never
            // matches.
            return configuration.Type.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries)
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Select(s => s.Trim())
                .Any(x => x.IndexOf(HardwareFilter, StringComparison.InvariantCultureIgnoreCase) >= 0);
        }
    }
}

/*
 * Drives the floating panels the bottom menu opens. A FloatingViewChangeEvent from the Messenger
 * picks the panel shown in CurrentComponent; for Settings it first loads the open configuration's
 * stored load settings, creating them when none are set. The LoadType and LoadFilePath setters
 * write back through SettingsHelper, keyed by that configuration's Version, HwVersion and SpecId.
 * SelectedLanguage changes the UI culture and saves it in the application settings.
 */
using System.Collections.Generic;
using System.Globalization;
using Configuration.Generator;
using Jalterex.Functional;
using Jalterex.WPF.Base;
using Jalterex.Wpf.Localization;
using NORBETRA.Configurator.Container;
using NORBETRA.Configurator.Events;
using NORBETRA.Configurator.LoadSettings;
using NORBETRA.Configurator.Properties;
using UI.Core.EventMessenger;
using Unity;

namespace NORBETRA.Configurator.FloatingComponents
{
    /// <summary>
    /// The floating panels the bottom menu opens: settings (how the open configuration is loaded
    /// on start), language and info. Shows the panel named by each FloatingViewChangeEvent.
    /// </summary>
    public class FloatingComponentViewModel : ViewModel
    {
        private readonly IConfigurationProvider _configurationProvider = DependencyFactory.Container.Resolve<IConfigurationProvider>();
        private FloatingComponentType _currentComponent;
        private LoadType _loadType;
        private string _loadFilePath;

        public FloatingComponentViewModel()
        {
            CloseCommand = new RelayCommand(() => CurrentComponent = FloatingComponentType.None);
            Messenger.Instance.Subscribe<FloatingViewChangeEvent>(GetType(), OnFloatingViewChange);
        }

        public RelayCommand CloseCommand { get; }

        public FloatingComponentType CurrentComponent
        {
            get => _currentComponent;
            set => SetProperty(ref _currentComponent, value);
        }

        /// <summary>How the open configuration is loaded when it is opened next.</summary>
        public LoadType LoadType
        {
            get => _loadType;
            // The chosen type is stored as an int under the open configuration's key, through
            // OnSuccess on the provider's result.
            set => SetProperty(ref _loadType, value, () => _configurationProvider.Provide()
                .OnSuccess(c => SettingsHelper.UpdateLoadType(c.Version, c.HwVersion, c.SpecId, (int)value)));
        }

        /// <summary>The file loaded with LoadType.LoadFromFile.</summary>
        public string LoadFilePath
        {
            get => _loadFilePath;
            set => SetProperty(ref _loadFilePath, value, () => _configurationProvider.Provide()
                .OnSuccess(c => SettingsHelper.UpdateLoadFilePath(c.Version, c.HwVersion, c.SpecId, value)));
        }

        public IEnumerable<CultureInfo> Languages => LanguageDictionary.Cultures;

        /// <summary>Texts follow the chosen language; it is kept for the next start.</summary>
        public CultureInfo SelectedLanguage
        {
            get => CultureInfo.CurrentUICulture;
            set
            {
                // Setting the default as well makes threads started later use the same language as
                // the current one.
                CultureInfo.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture = value;
                // Keeps the culture name, such as "de-DE", for the next start.
                Settings.Default.Locale = value.Name;
                Settings.Default.Save();
                OnPropertyChanged();
            }
        }

        private void OnFloatingViewChange(FloatingViewChangeEvent args)
        {
            // The settings panel shows the stored load settings of the open configuration.
            if (args.ComponentType == FloatingComponentType.Settings)
            {
                _configurationProvider.Provide().OnSuccess(c =>
                {
                    // A configuration with no stored settings gets them created first, so the read
                    // below has values to return.
                    if (SettingsHelper.GetLoadType(c.Version, c.HwVersion, c.SpecId) == LoadType.NotSet)
                    {
                        SettingsHelper.InitializeLoadSettings(c.Version, c.HwVersion, c.SpecId);
                    }
                    // The backing fields are written directly, so the setters' save callbacks do
                    // not run. The notifications are then raised by hand.
                    _loadType = SettingsHelper.GetLoadType(c.Version, c.HwVersion, c.SpecId);
                    _loadFilePath = SettingsHelper.GetLoadFileName(c.Version, c.HwVersion, c.SpecId);
                    OnPropertyChanged(nameof(LoadType));
                    OnPropertyChanged(nameof(LoadFilePath));
                });
            }
            // Set only after the settings are loaded, so the panel opens already showing them.
            CurrentComponent = args.ComponentType;
        }
    }
}

/*
 * Loads a saved configuration file into the current device in offline mode. The file is read as
 * XML or as semicolon-separated text, depending on its extension. A configuration version known to
 * the provider is then matched by hardware header, software version and spec id. The matched
 * version becomes the current configuration, and the stored property values are applied after the
 * device is initialized. Read errors, unknown versions and provider failures are logged or sent to
 * the messenger as failure notifications instead of being thrown.
 */
using System;
using System.Linq;
using System.Reflection;
using Configuration.Generator;
using NORBETRA.Portation;
using log4net;
using Jalterex.Functional;
using UI.Core.Communication.Events.Notification;
using UI.Core.Device;
using UI.Core.EventMessenger;
using UI.Core.Factory;
using UI.Core.Helpers.Extensions;

namespace NORBETRA.Configurator.Startup
{
    public class OpenConfiguration : IOpenConfiguration
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// A spec id of 1 marks the default configuration, which is matched to versions that have
        /// no Key. Any other id must equal Key.SpecId.
        /// </summary>
        private const int DefaultConfigurationSpecId = 1;
        private readonly IConfigurationProvider _configurationProvider;
        public OpenConfiguration(IConfigurationProvider configurationProvider)
        {
            _configurationProvider = configurationProvider;
        }

        public void OpenConfigurationFile(string filePath, CurrentDevice currentDevice)
        {
            // The extension is compared in any letter case: only ".config" is read as XML, and every
            // other extension goes to the semicolon-separated reader. A path without a dot uses
            // the whole path as the extension.
            var deserializeResult = String.Equals(filePath.Substring(filePath.LastIndexOf('.') + 1), "config",
            StringComparison.OrdinalIgnoreCase)
            ? FileStore.Instance.XmlDeserialize<ConfigurationPortation>(filePath)
            : FileStore.Instance.SemiColonSeparatedDeserialize(filePath);
            
            if (deserializeResult.IsSuccess)
            {
                LoadConfiguration(currentDevice, deserializeResult.Value);
            }
            else
            {
                // A file that cannot be read leaves the device and properties untouched and shows
                // the read error.
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure(deserializeResult.Error));
            }
        }

        private void LoadConfiguration(CurrentDevice currentDevice,
            ConfigurationPortation configurationPortation)
        {
            // Both filters are lazy and run only at FirstOrDefault. The hardware header must be
            // exactly equal, and the software version is compared with IsEqual.
            var configurationByHardware = _configurationProvider.ExistingConfigurationVersions
                .Where(cfg => cfg.HardwareVersion.Header == configurationPortation.HwVersion);
            var configurationByHardwareAndVersion = configurationByHardware
                .Where(cfg => cfg.SoftwareVersion.IsEqual(configurationPortation.Version));
            ExistingConfigurationVersion selectedConfiguration;
            // For example, SpecId 1 picks the first matching version whose Key is null. SpecId 3
            // picks the first whose Key.SpecId is 3. If there are duplicates, the first in
            // provider order wins.
            if (configurationPortation.SpecId == DefaultConfigurationSpecId)
            {
                selectedConfiguration = configurationByHardwareAndVersion
                    .FirstOrDefault(x => x.Key == null);
            }
            else
            {
                selectedConfiguration = configurationByHardwareAndVersion.
                    FirstOrDefault(x => x.Key != null && x.Key.SpecId == configurationPortation.SpecId);
            }
            if (selectedConfiguration != null)
            {
                var query = _configurationProvider.SetCurrentConfigurationByIdentity(selectedConfiguration.Identity,
                    currentDevice.FwHwFeatures, currentDevice.HardwareInfo);
                // If setting the current configuration fails, nothing is loaded and the error is
                // shown.
                if (query.IsSuccess)
                {
                    // The device is initialized from the provider's result and switched to offline
                    // before the file's property values are applied, so those values land on the
                    // newly loaded configuration.
                    currentDevice.InitializeOffline(query.Value);
                    currentDevice.SetConfigurationTypeOffline();
                    PropertyVault.Default.SetProperties(configurationPortation);
                }
                else
                {
                    Log.Error($"Failed to open configuration. {query.Error}");
                    Messenger.Instance.Send(MessageNotificationEventArgs.Failure(query.Error));
                }
            }
            else
            {
                // When no known version matches, the device is left unchanged, and the user is
                // told the file's version is not supported.
                Log.Error($"Failed to open configuration. {configurationPortation.Version}, Spec Id = {configurationPortation.SpecId} software version does not exist.");
                Messenger.Instance.Send(MessageNotificationEventArgs.Failure("Failed to load selected configuration file, because " + configurationPortation.Version + " version is not supported."));
            }
        }
    }
}

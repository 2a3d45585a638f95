/*
 * Stores, per firmware version, hardware version and spec id, how the configuration should be
 * reloaded and from which file, as user-scoped settings created at run time.
 * InitializeLoadSettings must run first for a given key triple, because it registers the two
 * properties that the update and get methods index by name. The getters swallow failures and fall
 * back to NotSet or null.
 */
using System;
using System.Configuration;

namespace NORBETRA.Configurator.LoadSettings
{
    public class SettingsHelper
    {
        /// <summary>
        /// Builds the key, e.g. version "1.2", hardware "B" and spec 5 give "1.2-B-5-ReloadType";
        /// the file path key differs only in its suffix.
        /// </summary>
        private static string GetLoadConfigurationSettingName(string version, string hardwareVersion, int specId)
        {
            return string.Format("{0}-{1}-{2}-ReloadType", version, hardwareVersion, specId);
        }

        private static string GetLoadConfigurationFilePathSettingName(string version, string hardwareVersion, int specId)
        {
            return string.Format("{0}-{1}-{2}-ReloadFilePath", version, hardwareVersion, specId);
        }

        public static void InitializeLoadSettings(string version, string hardwareVersion, int specId)
        {
            // Defaults to LoadFromDevice stored as an int, and uses the local file provider so the
            // value persists in the user config.
            SettingsProperty loadTypeProperty = new SettingsProperty(GetLoadConfigurationSettingName(version, hardwareVersion, specId))
            {
                DefaultValue = (int)LoadType.LoadFromDevice,
                IsReadOnly = false,
                PropertyType = typeof(int),
                Provider = Properties.Settings.Default.Providers["LocalFileSettingsProvider"]
            };
            loadTypeProperty.Attributes.Add(typeof(UserScopedSettingAttribute), new UserScopedSettingAttribute());
            Properties.Settings.Default.Properties.Add(loadTypeProperty);

            SettingsProperty loadFilePathProperty = new SettingsProperty(GetLoadConfigurationFilePathSettingName(version, hardwareVersion, specId))
            {
                DefaultValue = string.Empty,
                IsReadOnly = false,
                PropertyType = typeof(string),
                Provider = Properties.Settings.Default.Providers["LocalFileSettingsProvider"]
            };
            loadFilePathProperty.Attributes.Add(typeof(UserScopedSettingAttribute), new UserScopedSettingAttribute());
            Properties.Settings.Default.Properties.Add(loadFilePathProperty);

            // Reload drops cached values so the newly added properties are read from the stored
            // user settings.
            Properties.Settings.Default.Reload();

            // When UpgradeRequired is set, values from the previous application version are copied
            // over, and the flag is cleared and saved so this happens once; then the settings are
            // reloaded.
            if (Properties.Settings.Default.UpgradeRequired)
            {
                Properties.Settings.Default.Upgrade();
                Properties.Settings.Default.UpgradeRequired = false;
                Properties.Settings.Default.Save();
                Properties.Settings.Default.Reload();
            }
        }

        /// <summary>
        /// Saves immediately; the settings indexer throws if InitializeLoadSettings has not added
        /// the property for this key.
        /// </summary>
        public static void UpdateLoadType(string version, string hardwareVersion, int specId, int loadDefaultConfigurationState)
        {
            Properties.Settings.Default[GetLoadConfigurationSettingName(version, hardwareVersion, specId)] = loadDefaultConfigurationState;
            Properties.Settings.Default.Save();
        }

        public static void UpdateLoadFilePath(string version, string hardwareVersion, int specId, string reloadFilePath)
        {
            Properties.Settings.Default[GetLoadConfigurationFilePathSettingName(version, hardwareVersion, specId)] = reloadFilePath;
            Properties.Settings.Default.Save();
        }

        public static LoadType GetLoadType(string version, string hardwareVersion, int specId)
        {
            try
            {
                var loadType = Properties.Settings.Default[GetLoadConfigurationSettingName(version, hardwareVersion, specId)];
                if (loadType == null)
                {
                    return LoadType.NotSet;
                }
                // Stored as an int
                if (loadType is int)
                {
                    return (LoadType)loadType;
                }
                // Trying to restore from default value, that is not int.
                int newLoadType;
                // A string such as "2" parses to (LoadType)2; text that is not a number falls
                // through to NotSet.
                if (int.TryParse(loadType.ToString(), out newLoadType))
                {
                    return (LoadType)newLoadType;
                }
            }
            catch (Exception)
            {
                // failed to get load type for version, return NotSet
            }
            return LoadType.NotSet;
        }

        public static string GetLoadFileName(string version, string hardwareVersion, int specId)
        {
            try
            {
                // Gives the empty default when the property is initialized but never set, and null
                // when the lookup fails or the stored value is null.
                object restoredSavedFilePath = Properties.Settings.Default[GetLoadConfigurationFilePathSettingName(version, hardwareVersion, specId)];
                return restoredSavedFilePath?.ToString();
            }
            catch (Exception)
            {
                // no saved file name, return null
            }
            return null;
        }
    }
}

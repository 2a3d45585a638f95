/*
 * Gives each of the program's own message texts through a static method that pairs a fixed lookup
 * key with an English fallback. Every method hands that pair to the one private helper, which asks
 * the current language dictionary for the text, so the key and the fallback are the only things
 * each method decides.
 */
using Jalterex.Wpf.Localization;

namespace NORBETRA.Configurator.Properties
{
    /// <summary>
    /// Texts of the program's own messages in the current language, English when the language has
    /// no text for the key.
    /// </summary>
    public static class LocalizableStrings
    {
        /// <summary>
        /// Each text is a method rather than a stored string, so every call looks the key up again
        /// in whatever dictionary is current at that moment, while a string already fetched keeps
        /// its old language.
        /// </summary>
        public static string Notification_Open_directory_fail() => Translate("notification.open_directory_fail", "Could not open the directory");

        public static string Notification_Not_Supported() => Translate("notification.not_supported", "Not supported");

        public static string Messages_Feature_Not_Supported_By_Device() => Translate("messages.feature_not_supported_by_device", "This feature is not supported by the device");

        public static string Messages_Failed_To_Bind_Device_With_Iccid() => Translate("messages.failed_to_bind_device_with_iccid", "Failed to bind the device with the SIM card ICCID");

        public static string Messages_Failed_To_Unbind_Device_With_Iccid() => Translate("messages.failed_to_unbind_device_with_iccid", "Failed to unbind the device from the SIM card ICCID");

        public static string Label_Internal_error() => Translate("label.internal_error", "Internal error");

        public static string Label_Unknown_error() => Translate("label.unknown_error", "Unknown error");

        public static string Label_Keyword_set() => Translate("label.keyword_set", "Keyword set");

        public static string Label_Keyword_changed() => Translate("label.keyword_changed", "Keyword changed");

        public static string Label_Keyword_removed() => Translate("label.keyword_removed", "Keyword removed");

        public static string Label_Failed_to_set_keyword() => Translate("label.failed_to_set_keyword", "Failed to set keyword");

        public static string Label_Failed_to_change_keyword() => Translate("label.failed_to_change_keyword", "Failed to change keyword");

        public static string Label_Failed_to_remove_keyword() => Translate("label.failed_to_remove_keyword", "Failed to remove keyword");

        /// <summary>
        /// Null goes in as the formatting arguments, so none of these texts can fill placeholders;
        /// a text that needs a value must call LanguageDictionary.Current.Translate directly with
        /// its arguments.
        /// </summary>
        private static string Translate(string key, string defaultValue) => LanguageDictionary.Current.Translate(key, null, defaultValue);
    }
}

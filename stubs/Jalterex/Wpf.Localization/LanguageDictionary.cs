// Stand-in for Jalterex.Wpf.Localization: texts by key per culture, with a fallback dictionary for missing keys.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Jalterex.Wpf.Localization
{
    public class LanguageDictionary
    {
        private static readonly Dictionary<CultureInfo, LanguageDictionary> Dictionaries = new Dictionary<CultureInfo, LanguageDictionary>();
        private static readonly LanguageDictionary Empty = new LanguageDictionary(CultureInfo.InvariantCulture);
        private static LanguageDictionary _fallback;

        public LanguageDictionary(CultureInfo culture)
        {
            Culture = culture;
        }

        public CultureInfo Culture { get; }

        /// <summary>Texts of this dictionary by key.</summary>
        protected Dictionary<string, string> Texts { get; } = new Dictionary<string, string>();

        /// <summary>The dictionary of the current UI culture (or of its parent culture), else the fallback one.</summary>
        public static LanguageDictionary Current
        {
            get
            {
                for (var culture = CultureInfo.CurrentUICulture; !Equals(culture, CultureInfo.InvariantCulture); culture = culture.Parent)
                {
                    if (Dictionaries.TryGetValue(culture, out var dictionary))
                    {
                        return dictionary;
                    }
                }
                return _fallback ?? Empty;
            }
        }

        protected static LanguageDictionary Fallback => _fallback;

        /// <summary>The cultures that have a dictionary.</summary>
        public static IEnumerable<CultureInfo> Cultures => Dictionaries.Keys;

        public static void RegisterDictionary(CultureInfo culture, LanguageDictionary dictionary) => Dictionaries[culture] = dictionary;

        public static void RegisterFallbackDictionary(LanguageDictionary dictionary) => _fallback = dictionary;

        /// <summary>The text for the key, from this dictionary, else the fallback one, else defaultValue; formatted with parameters when given.</summary>
        public string Translate(string key, object[] parameters = null, string defaultValue = null)
        {
            var text = FindText(key) ?? defaultValue;
            return text != null && parameters != null ? string.Format(Culture, text, parameters) : text;
        }

        /// <summary>The translation of the key as a T (e.g. a tooltip); null when the dictionary cannot build a T.</summary>
        public T Translate<T>(string key, string defaultValue, object[] parameters)
        {
            return TranslateTo(typeof(T), key, defaultValue, parameters) is T value ? value : default(T);
        }

        protected virtual object TranslateTo(Type type, string key, string defaultValue, object[] parameters)
        {
            return type == typeof(string) ? Translate(key, parameters, defaultValue) : null;
        }

        protected string FindText(string key)
        {
            if (key != null && Texts.TryGetValue(key, out var text))
            {
                return text;
            }
            return _fallback != null && _fallback != this ? _fallback.FindText(key) : null;
        }
    }

    public static class TranslateExtensions
    {
        /// <summary>The current translation of the key; null when no dictionary has it.</summary>
        public static object Translate(this string key) => LanguageDictionary.Current.Translate(key);
    }
}

/*
 * Caches resource dictionaries by source URI in a static map so each source is loaded once and
 * then shared.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace NORBETRA.Configurator
{
    public class SharedResourceDictionary : ResourceDictionary
    {
        public SharedResourceDictionary()
        {
        }

        public new Uri Source
        {
            get => _sourceUri;
            set
            {
                _sourceUri = value;

                // The first dictionary for a URI loads it and registers itself; later ones merge
                // that instance instead of reloading.
                if (!SharedDictionaries.ContainsKey(value))
                {
                    base.Source = value;

                    SharedDictionaries.Add(value, this);
                }
                else
                {
                    MergedDictionaries.Add(SharedDictionaries[value]);
                }
            }
        }

        private Uri _sourceUri;

        public static Dictionary<Uri, ResourceDictionary> SharedDictionaries = new Dictionary<Uri, ResourceDictionary>();
    }
}

/*
 * Supplies brand settings: text values from a brand resource dictionary; configuration, preset and
 * localization paths; and the list of configuration families. Families come either from manifest
 * resources of the Brand assembly or from subdirectories on disk, depending on LoadedFromAssembly.
 * Initialize must run before any Brand property is read, because each of those properties indexes
 * _resourceDictionary.
 */
using Configuration.Generator;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.IO;

namespace NORBETRA.Configurator.Branding
{
	public class ApplyBrand : IApplyBrand, IConfigurationSettings
    {
        public ApplyBrand()
        {
            FamiliesSettings = new List<FamilySettings>();
        }
        public void Initialize()
        {
            _resourceDictionary = new ResourceDictionary()
            {
                Source = new Uri("/Brand;component/BrandResourceDictionary.xaml", UriKind.RelativeOrAbsolute)
            };
        }
        public void ExtractPresets(IEnumerable<string> presetsLocations)
        {
            EmbeddedPresetManager.Extract(PresetsSettingsPath, presetsLocations);
        }
        /// <summary>
        /// Copies each file into PresetsSettingsPath under its own file name, overwriting existing
        /// files; if two sources share a name, only the later one remains.
        /// </summary>
        public void CopyPresets(IEnumerable<string> presetsPaths)
        {
            Directory.CreateDirectory(PresetsSettingsPath);
            foreach (var presetsFile in presetsPaths)
            {
                var fileName = Path.GetFileName(presetsFile);
                var newPresetFile = Path.Combine(PresetsSettingsPath, fileName);
                File.Copy(presetsFile, newPresetFile, true);
            }
        }
        public void SetConfigurationsSettings()
        {
            // Family names come from resource names, for example
            // "Brand.Configurations.NORBETRA1.Specs.a.xml" gives "NORBETRA1".
            if (LoadedFromAssembly)
            {
                var resources = Assembly.Load("Brand").GetManifestResourceNames();
                // If a resource has no dot after the family part, IndexOf returns -1 and Substring
                // throws. Distinct keeps one family per name, however many resources that family
                // has.
                var configurationFamilies = resources.Where(x => x.StartsWith("Brand.Configurations.")).Select(x => x.Replace("Brand.Configurations.", "")).Select(x => x.Substring(0, x.IndexOf(".", StringComparison.Ordinal))).Distinct().ToArray();
                foreach (var configurationFamily in configurationFamilies)
                {
                    // The trailing flag is true here and false in the disk branch, matching where
                    // the spec entries came from.
                    var fSpecs = resources.Where(x => x.StartsWith("Brand.Configurations." + configurationFamily + ".Specs.")).ToArray();
                    var familySettings = new FamilySettings(configurationFamily, fSpecs, true);
                    FamiliesSettings.Add(familySettings);
                }
            }
            else
            {
                var configurationFamiliesDir = Directory.GetDirectories(ConfigurationsPath);
                foreach (var fDir in configurationFamiliesDir)
                {
                    // Each subdirectory counts as a family and is passed as its full path. A
                    // subdirectory without a Specs folder makes GetFiles throw.
                    var fSpecs = Directory.GetFiles(Path.Combine(fDir, "Specs"));
                    var familySettings = new FamilySettings(fDir, fSpecs, false);
                    FamiliesSettings.Add(familySettings);
                }
            }
            // Families are appended to the existing list and then sorted, so calling this method
            // twice lists each family twice.
            FamiliesSettings = new List<FamilySettings>(FamiliesSettings.OrderBy(x => x.FamilyName));
        }
        public string ConfigurationFilePath { get; set; }
        /// <summary>
        /// Defaults to the embedded-resource branch unless it is set to false before
        /// SetConfigurationsSettings runs.
        /// </summary>
        public bool LoadedFromAssembly { get; set; } = true;
        /// <summary>
        /// A missing key gives null rather than an exception.
        /// </summary>
        public string BrandTitle => _resourceDictionary["Brand.Title"]?.ToString();
        public string BrandWeb => _resourceDictionary["Brand.Web"]?.ToString();
        public string BrandFacebook => _resourceDictionary["Brand.Facebook"]?.ToString();
        public string BrandYoutube => _resourceDictionary["Brand.Youtube"]?.ToString();
        public string BrandTwitter => _resourceDictionary["Brand.Twitter"]?.ToString();
        public string BrandInstagram => _resourceDictionary["Brand.Instagram"]?.ToString();
        public string BrandLinkedIn => _resourceDictionary["Brand.LinkedIn"]?.ToString();
        public string BrandCrowd => _resourceDictionary["Brand.Crowd"]?.ToString();
        public string BrandWiki => _resourceDictionary["Brand.Wiki"]?.ToString();
        public string ConfigurationsPath { get; set; }
        public string PresetsSettingsPath { get; set; }
        public string LocalizationsPath { get; set; }
        /// <summary>
        /// Null when the process has no entry assembly.
        /// </summary>
        public Version ConfiguratorVersion => Assembly.GetEntryAssembly()?.GetName().Version;
        public bool InheritanceEnabled => true;
        public List<FamilySettings> FamiliesSettings { get; private set; }
        private ResourceDictionary _resourceDictionary;
    }
}

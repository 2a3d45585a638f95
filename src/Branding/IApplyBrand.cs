/*
 * Declares what a brand must supply: setup steps for initializing, extracting and copying presets
 * and applying configuration settings, plus the brand's title, web and social links, settable
 * configuration, presets-settings and localization paths, and its family settings; the interface
 * itself sets no order for these calls.
 */
using System.Collections.Generic;
using Configuration.Generator;

namespace NORBETRA.Configurator.Branding
{
    public interface IApplyBrand
    {
        void Initialize();
        void ExtractPresets(IEnumerable<string> presetsLocations);
        void CopyPresets(IEnumerable<string> presetsPaths);
        void SetConfigurationsSettings();
        string ConfigurationFilePath { get; set; }
        bool LoadedFromAssembly { get; set; }
        string BrandTitle { get; }
        string BrandWeb { get; }
        string BrandFacebook { get; }
        string BrandYoutube { get; }
        string BrandTwitter { get; }
        string BrandInstagram { get; }
        string BrandLinkedIn { get; }
        string BrandCrowd { get; }
        string BrandWiki { get; }
        string ConfigurationsPath { get; set; }
        string PresetsSettingsPath { get; set; }
        string LocalizationsPath { get; set; }
        List<FamilySettings> FamiliesSettings { get; }
    }
}

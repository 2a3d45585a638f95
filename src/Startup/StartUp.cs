/*
 * Prepares the application at launch. It reads the command line to take a configuration file path
 * or run a console command. It then applies the brand's configuration settings and sets up the
 * configuration provider. Finally, it registers the localization dictionaries and sets the UI
 * culture. SetCulture runs after SetCommands, so the brand object given to the commands has
 * already been handled when the localization paths and preset locations are read from it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Configuration.Generator;
using NORBETRA.Configurator.Branding;
using NORBETRA.Configurator.Container;
using NORBETRA.Configurator.Startup.Commands;
using ManyConsole;
using Jalterex.Wpf.Localization;
using UI.Core.Localization;

namespace NORBETRA.Configurator.Startup
{
    public class StartUp
    {
        private readonly IApplyBrand _applyBrand;
        public StartUp(IApplyBrand applyBrand)
        {
            _applyBrand = applyBrand;
        }

        /// <summary>
        /// With no event args, argument handling is skipped, but settings, provider setup and
        /// localization still run.
        /// </summary>
        public void SetStartUp(StartupEventArgs e = null)
        {
            SetCommands(e);
            SetCulture(LocalizationsPaths());
        }

        private void SetCommands(StartupEventArgs e)
        {
            if (e != null && e.Args.Length > 0)
            {
                // The extension comparison is case-sensitive: only an existing file ending exactly
                // in ".cfg" is taken as a path. Anything else goes to the dispatcher, which can
                // throw for an unknown command name.
                if (Path.GetExtension(e.Args[0]) == ".cfg" && File.Exists(e.Args[0]))
                {
                    _applyBrand.ConfigurationFilePath = e.Args[0];
                }
                else
                {
                    CommandDispatcher.DispatchCommand(new ConsoleCommand[]
                    {
                        new LoadBrandCommand(_applyBrand),
                        new OpenCfgCommand(_applyBrand)
                    }, e.Args);
                }
            }
            // Runs whether or not any arguments were given.
            _applyBrand.SetConfigurationsSettings();
            DependencyFactory.SetupConfigurationProvider();
        }

        private void SetCulture(IEnumerable<string> localizationsPaths)
        {
            foreach (var path in localizationsPaths)
            {
                try
                {
                    // The culture name is the five characters just before the last four. For
                    // example, "Brand.Localization.de-DE.xml" gives "de-DE". A name that is not a
                    // known culture is skipped.
                    var culture = CultureInfo.GetCultureInfo(path.Substring(path.Length - 9, 5));
                    LanguageDictionary.RegisterDictionary(culture,
                        new XmlLanguageDictionary(culture, path, _applyBrand.LoadedFromAssembly));
                    // en-US is also registered as the fallback dictionary, using a second instance
                    // built from the same path.
                    if (culture.Equals(CultureInfo.GetCultureInfo("en-US")))
                    {
                        LanguageDictionary.RegisterFallbackDictionary(
                            new XmlLanguageDictionary(culture, path, _applyBrand.LoadedFromAssembly));
                    }
                }
                catch (CultureNotFoundException)
                {

                }
            }
            // The language chosen in the language panel is the one the texts follow.
            if (!string.IsNullOrEmpty(Properties.Settings.Default.Locale))
            {
                // Setting the default thread UI culture as well makes threads started later use
                // the saved language. The setting defaults to "en-US".
                CultureInfo.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.GetCultureInfo(Properties.Settings.Default.Locale);
            }
        }

        private IEnumerable<string> LocalizationsPaths()
        {
            string[] result;
            if (_applyBrand.LoadedFromAssembly)
            {
                // Localization dictionaries are the embedded resources of the Brand assembly whose
                // names start with the localization prefix. Preset resources are those containing
                // "Presets." anywhere in their names.
                var manifestResourceNames = Assembly.Load("Brand").GetManifestResourceNames();
                result = manifestResourceNames.Where(x => x.StartsWith("Brand.Localization.")).ToArray();
                var presetsResourceNames = manifestResourceNames.Where(x => x.Contains("Presets.")).ToList();
                if (presetsResourceNames.Count != 0)
                {
                    _applyBrand.ExtractPresets(presetsResourceNames);
                }
            }
            else
            {
                // From disk, every XML file under the localization folder and its subfolders is
                // used. Each family's presets are copied only when its folder exists and holds at
                // least one XML file.
                result = Directory.GetFiles(_applyBrand.LocalizationsPath, "*.xml",
                    SearchOption.AllDirectories);
                foreach (var family in _applyBrand.FamiliesSettings)
                {
                    if (Directory.Exists(family.PresetsPath))
                    {
                        var files = Directory.GetFiles(family.PresetsPath, "*.xml").ToList();
                        if (files.Count != 0)
                        {
                            _applyBrand.CopyPresets(files);
                        }
                    }
                }
            }
            return result;
        }
    }
}

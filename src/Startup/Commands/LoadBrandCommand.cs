/*
 * Implements the "load" console command. It passes the configuration and localization paths to the
 * injected IApplyBrand and, when a report directory is given, analyses the configuration directory
 * and writes the report there.
 */
using NORBETRA.Configurator.Branding;
using NORBETRA.Configurator.Container;
using ManyConsole;
using Unity;

namespace NORBETRA.Configurator.Startup.Commands
{
    public class LoadBrandCommand : ConsoleCommand
    {
        private readonly IApplyBrand _applyBrand;

        public LoadBrandCommand(IApplyBrand applyBrand)
        {
            _applyBrand = applyBrand;
            
            IsCommand("load");

            // The trailing "=" in each prototype means the option takes a value. Config and
            // localization are required; validatedir is optional.
            HasRequiredOption("config=", null, x => ConfigPath = x);
            HasRequiredOption("localization=", null, x => LocalizationPath = x);
            HasOption("validatedir=", null, x => ValidationReportDirectory = x);
        }

        private string ConfigPath { get; set; }
        private string LocalizationPath { get; set; }
        private string ValidationReportDirectory { get; set; }

        public override int Run(string[] remainingArguments)
        {
            _applyBrand.ConfigurationsPath = ConfigPath;
            _applyBrand.LocalizationsPath = LocalizationPath;
            _applyBrand.LoadedFromAssembly = false;

            // A missing or empty validatedir skips validation entirely.
            if (!string.IsNullOrEmpty(ValidationReportDirectory))
            {
                RunValidationCheck();
            }
                
            return 0;
        }

        private void RunValidationCheck()
        {
            // Both services are resolved from the static container at call time. The report writer
            // is initialised with its directory before the analysis runs.
            DependencyFactory.Container.Resolve<ConfigurationParser.IReportWriter>().Init(ValidationReportDirectory);
            DependencyFactory.Container.Resolve<ConfigurationParser.IDirectoryRunner>().AnalyseDir(ConfigPath);
        }
    }
}

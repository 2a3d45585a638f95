/*
 * Implements the "open" console command, which stores its required cfg value as the configuration
 * file path on the injected IApplyBrand.
 */
using NORBETRA.Configurator.Branding;
using ManyConsole;

namespace NORBETRA.Configurator.Startup.Commands
{
    public class OpenCfgCommand : ConsoleCommand
    {
        private readonly IApplyBrand _applyBrand;

        public OpenCfgCommand(IApplyBrand applyBrand)
        {
            _applyBrand = applyBrand;
            
            IsCommand("open");

            HasRequiredOption("cfg=", null, x => CfgPath = x);
        }
        
        private string CfgPath { get; set; }

        public override int Run(string[] remainingArguments)
        {
            _applyBrand.ConfigurationFilePath = CfgPath;

            // Always returns exit code 0.
            return 0;
        }
    }
}

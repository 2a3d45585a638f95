using System;
using ManyConsole;
using NORBETRA.Configurator.Branding;
using NORBETRA.Configurator.Container;
using NORBETRA.Configurator.Startup.Commands;
using Unity;
using Xunit;

namespace NORBETRA.Configurator.Tests
{
    public class StartupTests
    {
        [Fact]
        public void LoadCommandSetsFoldersAndRejectsUnknownCommand()
        {
            var brand = new ApplyBrand();
            CommandDispatcher.DispatchCommand(new ConsoleCommand[] { new LoadBrandCommand(brand), new OpenCfgCommand(brand) },
                new[] { "LOAD", "--config=/tmp/cfg", "--localization=/tmp/loc" });
            Assert.Equal("/tmp/cfg", brand.ConfigurationsPath);
            Assert.Equal("/tmp/loc", brand.LocalizationsPath);
            Assert.False(brand.LoadedFromAssembly);

            Assert.ThrowsAny<Exception>(() => CommandDispatcher.DispatchCommand(
                new ConsoleCommand[] { new LoadBrandCommand(brand), new OpenCfgCommand(brand) }, new[] { "nothing" }));
        }
    }
}

/*
 * Declares one operation: opening a configuration file for a given current device.
 */
using UI.Core.Device;

namespace NORBETRA.Configurator.Startup
{
    public interface IOpenConfiguration
    {
        void OpenConfigurationFile(string filePath, CurrentDevice currentDevice);
    }
}

/*
 * Declares the driver queries the program relies on: presence, version, and whether a version
 * check is due.
 */
using System;

namespace NORBETRA.Configurator.Services
{
    public interface IDriverService
    {
        bool HasDriverInstalled();
        bool ShouldCheckDriverVersion();
        void SaveCurrentVersion();
        Version GetDriverVersion();
    }
}

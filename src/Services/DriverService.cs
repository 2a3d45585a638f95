/*
 * Finds the installed USB serial driver through the registry's driver package list and reads the
 * file version of its driver file. It also keeps, in a small text file under common application
 * data, the last application version for which the driver was checked. ShouldCheckDriverVersion
 * compares the running assembly's version with that stored one, and SaveCurrentVersion writes the
 * current version, so a caller that saves after checking triggers a new check only when the
 * application version rises. Failures while reading the registry, or while reading or saving the
 * version file, are logged and turn into empty paths or a 0.0 version.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using NORBETRA.Configurator.Utils;
using log4net;
using Microsoft.Win32;

namespace NORBETRA.Configurator.Services
{
    public class DriverService : IDriverService
    {
        private readonly string DriverRegPath = @"SYSTEM\DriverDatabase\DriverPackages"; // registry path for driver list
        private readonly string VersionFileName = "ConfiguratorVersion.dat";
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        // path to driver versions
        private static readonly string VersionCheckDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            Assembly.GetCallingAssembly()
                .GetCustomAttributes(typeof(BuildInformation), false)
                .Cast<BuildInformation>()
                .First().Brand, "Configurator", "Settings");

        public bool HasDriverInstalled()
        {
            // check if current driver is install
            var driverPath = GetDriverPathFromRegistry();
            // GetDriverFilePath returns null when no matching file exists, and File.Exists(null)
            // is false, so the result is false in that case too.
            return File.Exists(GetDriverFilePath(driverPath));
        }

        public bool ShouldCheckDriverVersion()
        {
            // check versions
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            var lastVersion = GetLastCheckVersion();

            return version > lastVersion;
        }

        public void SaveCurrentVersion()
        {
            try
            {
                // write bytes to file
                if (!Directory.Exists(VersionCheckDirectory))
                {
                    Directory.CreateDirectory(VersionCheckDirectory);
                }

                var filepath = Path.Combine(VersionCheckDirectory, VersionFileName);
                byte[] fileBytes = Encoding.Default.GetBytes(Assembly.GetExecutingAssembly().GetName().Version.ToString());
                // File.Create overwrites any earlier file, so only the latest saved version is
                // kept.
                using (var stream = File.Create(filepath))
                    stream.Write(fileBytes, 0, fileBytes.Length);
            }
            catch (Exception e)
            {
                Log.Error("Error saving version", e);
            }
        }

        public Version GetDriverVersion()
        {
            // default version
            var version = new Version();
            //get file path in registry
            var driverPath = GetDriverPathFromRegistry();
            var path = GetDriverFilePath(driverPath);

            // A missing driver file yields the default 0.0 version instead of an exception.
            if (!File.Exists(path))
                return version;

            // get file info to parse version
            var versionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(path);
            // The four file version parts are combined in order, for example 3.0.1504.0.
            return new Version(versionInfo.FileMajorPart, versionInfo.FileMinorPart, versionInfo.FileBuildPart, versionInfo.FilePrivatePart);
        }

        private string GetDriverFilePath(string driverPath)
        {
            // The subfolder is chosen by the bitness of the operating system, not of the running
            // process.
            var arch = Environment.Is64BitOperatingSystem ? "x64" : "x86";

            if (!Directory.Exists(driverPath))
                return string.Empty;

            // check architecture folder in path
            var driverDirectory = Path.Combine(driverPath, arch);

            if (string.IsNullOrEmpty(driverDirectory) || !Directory.Exists(driverDirectory))
                return string.Empty;

            // check drivers
            return Directory.GetFiles(driverDirectory).FirstOrDefault(f => f.EndsWith("usb2ser.sys", StringComparison.OrdinalIgnoreCase));
        }

        private Version GetLastCheckVersion()
        {
            try
            {
                var version = new Version();

                // read all bytes from file and create string
                if (!Directory.Exists(VersionCheckDirectory))
                    return version;

                var path = Path.Combine(VersionCheckDirectory, VersionFileName);

                if (!File.Exists(path))
                    return version;

                // Version.Parse throws on malformed text; the catch below then returns 0.0, so the
                // next ShouldCheckDriverVersion call returns true.
                return Version.Parse(File.ReadAllText(path));
            }
            catch (Exception e)
            {
                Log.Error("Error parsing version from file.", e);
                return new Version();
            }
        }

        private string GetDriverPathFromRegistry()
        {
            try
            {
                using (var packRegistry = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
                using (var driverRegistry = packRegistry.OpenSubKey(DriverRegPath))
                {
                    if (driverRegistry == null)
                        return string.Empty;

                    // find usb2ser in list of drivers
                    var enumerableKeys = driverRegistry.GetSubKeyNames()
                        .Where(n => n.Contains("usb2ser"));

                    // Materialized once so that the Any check and the later loop do not enumerate
                    // the query twice.
                    var keys = enumerableKeys as string[] ?? enumerableKeys.ToArray();

                    if (!keys.Any())
                        return string.Empty;

                    return GetPathFromKeys(keys, driverRegistry);
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed while reading registry for driver path.", e);
                return string.Empty;
            }
        }

        private string GetPathFromKeys(string[] enumerableKeys, RegistryKey key)
        {
            // check key provider for MediaTek
            foreach (var subKey in enumerableKeys)
            {
                // Subkeys are tried in the order GetSubKeyNames returned them. The first one whose
                // Provider value matches case-insensitively supplies its OemPath value as the
                // driver directory.
                using var driverKey = key.OpenSubKey(subKey);

                if (driverKey != null && string.Equals(driverKey.GetValue("Provider").ToString(), "MediaTek", StringComparison.OrdinalIgnoreCase))
                {
                    return driverKey.GetValue("OemPath").ToString();
                }
            }

            return string.Empty;
        }
    }
}

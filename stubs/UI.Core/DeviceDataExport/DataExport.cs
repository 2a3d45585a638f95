// Stand-in for UI.Core's export folders: where a capture or download of one device is gathered and zipped
// (<dir>/<fmType>_<imei>_<kind>_<time> and the .zip beside it).
using System;
using System.IO;

namespace UI.Core.DeviceDataExport
{
    public abstract class DataExport
    {
        protected DataExport(string kind, string fmType, string imei, string directory)
        {
            string name = $"{fmType}_{imei}_{kind}_{DateTime.Now:yyyyMMdd_HHmmss}";
            OutputDirectory = Path.Combine(directory, name);
            ZipPath = Path.Combine(directory, name + ".zip");
            CfgPath = Path.Combine(OutputDirectory, "configuration.cfg");
        }

        /// <summary>Working folder that is zipped and then deleted.</summary>
        public string OutputDirectory { get; }

        public string ZipPath { get; }

        /// <summary>Where the device's configuration goes in the working folder.</summary>
        public string CfgPath { get; }
    }

    public class LogExport : DataExport
    {
        public LogExport(string fmType, string imei, string directory) : base("log", fmType, imei, directory)
        {
            LogPath = Path.Combine(OutputDirectory, "log.txt");
        }

        public string LogPath { get; }
    }

    public class DumpExport : DataExport
    {
        public DumpExport(string fmType, string imei, string directory) : base("dump", fmType, imei, directory)
        {
        }
    }

    public class CertificateFilesExport : DataExport
    {
        public CertificateFilesExport(string fmType, string imei, string directory) : base("certificates", fmType, imei, directory)
        {
        }
    }
}

// Stand-in for UI.Core's listing entry of a certificate file stored on the device.
using UI.Core.Helpers.Enums.FileManagement;

namespace UI.Core.Communication.Models.FileManagement
{
    public class CertificateInDeviceInfo
    {
        public CertificateInDeviceInfo(string path, FileManagementRequestParameterDownloadValue type)
        {
            Path = path;
            Type = type;
        }

        public string Path { get; }

        public FileManagementRequestParameterDownloadValue Type { get; }
    }
}

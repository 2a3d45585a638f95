// Stand-in for UI.Core's certificate helpers: the short label of a certificate kind and the kind of a file by its name.
using System;
using UI.Core.Helpers.Enums.FileManagement;

namespace UI.Core.Helpers
{
    public static class CertificatesUtils
    {
        public static string GetSimplifiedNameFromType(FileManagementRequestParameterDownloadValue type)
        {
            switch (type)
            {
                case FileManagementRequestParameterDownloadValue.CaCertificate:
                    return "CA";
                case FileManagementRequestParameterDownloadValue.ClientCertificate:
                    return "Client certificate";
                default:
                    return "Private key";
            }
        }

        /// <summary>*.key is a private key, *.pem.crt a client certificate, any other *.pem a CA certificate.</summary>
        public static FileManagementRequestParameterDownloadValue GetTypeFromFileName(string fileName)
        {
            if (fileName.EndsWith(".key", StringComparison.OrdinalIgnoreCase))
                return FileManagementRequestParameterDownloadValue.PrivateKey;
            return fileName.EndsWith(".pem.crt", StringComparison.OrdinalIgnoreCase)
                ? FileManagementRequestParameterDownloadValue.ClientCertificate
                : FileManagementRequestParameterDownloadValue.CaCertificate;
        }
    }
}

// Stand-in for UI.Core's kinds of certificate file the device stores.
namespace UI.Core.Helpers.Enums.FileManagement
{
    public enum FileManagementRequestParameterDownloadValue
    {
        CaCertificate,
        ClientCertificate,
        PrivateKey
    }
}

// Stand-in for UI.Core's device link interface: SIM PIN and SIM lock, certificate files.
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using UI.Core.Communication;
using UI.Core.Communication.Models.FileManagement;
using UI.Core.Helpers.Enums;

namespace UI.Core
{
    public partial interface ICommunication
    {
        Task<Result<SimOperationInfo>> OnSimPinOperationAsyncCommand(SimPinOperationCode operationCode, string currentPin, string newPin, CancellationToken cancellationToken);

        Task<Result> UnlockSimCardCommand(string unlockCode, CancellationToken cancellationToken);

        Task<Result<List<CertificateInDeviceInfo>>> ListExistingCertificateFiles(CancellationToken cancellationToken);

        Task<Result> UploadCertificateFilesToDevice(IEnumerable<string> fileNames, CancellationToken cancellationToken);

        Task<Result> DownloadCertificateFilesFromDevice(IEnumerable<string> devicePaths, string outputDirectory, CancellationToken cancellationToken);

        Task<Result> DeleteFilesFromDevice(IEnumerable<string> devicePaths, CancellationToken cancellationToken);
    }
}

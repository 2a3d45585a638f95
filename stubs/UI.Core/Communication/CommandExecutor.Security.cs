// Stand-in for UI.Core's device link: SIM PIN operations, SIM lock and certificate files, answered from the SimulatedDevice.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using UI.Core.Communication;
using UI.Core.Communication.Events.CertificateUpload;
using UI.Core.Communication.Events.FileDownload;
using UI.Core.Communication.Models.FileManagement;
using UI.Core.Device.Simulation;
using UI.Core.EventMessenger;
using UI.Core.Helpers;
using UI.Core.Helpers.Enums;

namespace UI.Core
{
    public partial class CommandExecutor
    {
        public async Task<Result<SimOperationInfo>> OnSimPinOperationAsyncCommand(SimPinOperationCode operationCode, string currentPin, string newPin, CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail<SimOperationInfo>(NotConnectedError);
            return Result.Ok(Device.RunSimPinOperation(operationCode, currentPin, newPin));
        }

        /// <summary>A right code lifts the SIM lock and puts the device back on the base spec.</summary>
        public async Task<Result> UnlockSimCardCommand(string unlockCode, CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail(NotConnectedError);
            if (string.IsNullOrEmpty(Device.SimUnlockCode) || unlockCode != Device.SimUnlockCode)
                return Result.Fail("Wrong SIM unlock code");
            Device.SpecId = 1;
            return Result.Ok();
        }

        public async Task<Result<List<CertificateInDeviceInfo>>> ListExistingCertificateFiles(CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail<List<CertificateInDeviceInfo>>(NotConnectedError);
            return Result.Ok(Device.CertificateFiles.Select(x => new CertificateInDeviceInfo(x.Key, x.Value.Type)).ToList());
        }

        /// <summary>Writes the files to the device under their names, reporting file and chunk progress.</summary>
        public async Task<Result> UploadCertificateFilesToDevice(IEnumerable<string> fileNames, CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail(NotConnectedError);
            var files = fileNames.ToList();
            for (int i = 0; i < files.Count; i++)
            {
                if (cancellationToken.IsCancellationRequested)
                    return Result.Fail("Upload was cancelled");
                Messenger.Instance.Send(new CertificateUploadingFileEventArgs(i + 1, files.Count));
                byte[] content;
                try
                {
                    content = File.ReadAllBytes(files[i]);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    return Result.Fail($"Could not read {files[i]}. {e.Message}");
                }
                SendChunks(content.Length, (chunk, chunks) => new CertificateUploadingChunkEventArgs(chunk, chunks));
                string name = Path.GetFileName(files[i]);
                Device.CertificateFiles[name] = new SimulatedFile { Type = CertificatesUtils.GetTypeFromFileName(name), Content = content };
            }
            return Result.Ok();
        }

        public async Task<Result> DownloadCertificateFilesFromDevice(IEnumerable<string> devicePaths, string outputDirectory, CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail(NotConnectedError);
            var paths = devicePaths.ToList();
            for (int i = 0; i < paths.Count; i++)
            {
                if (cancellationToken.IsCancellationRequested)
                    return Result.Fail("Download was cancelled");
                if (!Device.CertificateFiles.TryGetValue(paths[i], out SimulatedFile file))
                    return Result.Fail($"{paths[i]} is not on the device");
                Messenger.Instance.Send(new DownloadFileEventArgs(i + 1, paths.Count));
                SendChunks(file.Content.Length, (chunk, chunks) => new CaptureChunkEventArgs(chunk, chunks));
                File.WriteAllBytes(Path.Combine(outputDirectory, Path.GetFileName(paths[i])), file.Content);
            }
            return Result.Ok();
        }

        public async Task<Result> DeleteFilesFromDevice(IEnumerable<string> devicePaths, CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail(NotConnectedError);
            foreach (string path in devicePaths.ToList())
            {
                Messenger.Instance.Send(new DeleteFileEventArgs(path));
                if (!Device.CertificateFiles.Remove(path))
                    return Result.Fail($"{path} is not on the device");
            }
            return Result.Ok();
        }
    }
}

// Stand-in for UI.Core's device link: log, dump and accelerometer captures, answered from the SimulatedDevice and written into the given folder.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using UI.Core.Communication.Events.FileDownload;
using UI.Core.EventMessenger;

namespace UI.Core
{
    public partial class CommandExecutor
    {
        /// <summary>Size of the pieces a file is read from the device in.</summary>
        private const int ChunkSize = 512;

        /// <summary>Reports the chunks a file of the given length is sent in.</summary>
        private static void SendChunks<T>(int length, Func<int, int, T> progress)
        {
            int chunks = Math.Max(1, (length + ChunkSize - 1) / ChunkSize);
            for (int chunk = 1; chunk <= chunks; chunk++)
                Messenger.Instance.Send(progress(chunk, chunks));
        }

        /// <summary>Listens to the device log for the capture time; the value is the lines it printed.</summary>
        public async Task<Result<string>> CaptureLog(TimeSpan captureTime, CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail<string>(NotConnectedError);
            try
            {
                await Task.Delay(captureTime, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                return Result.Fail<string>("Log capture was cancelled");
            }
            string log = string.Join(Environment.NewLine, Device.LogLines);
            Device.LogLines.Clear();
            return Result.Ok(log);
        }

        /// <summary>Reads every dump file on the device into the folder, reporting file and chunk progress.</summary>
        public async Task<Result> CaptureDump(string outputDirectory, CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail(NotConnectedError);
            var files = Device.DumpFiles.ToList();
            for (int i = 0; i < files.Count; i++)
            {
                if (cancellationToken.IsCancellationRequested)
                    return Result.Fail("Dump capture was cancelled");
                Messenger.Instance.Send(new DownloadFileEventArgs(i + 1, files.Count));
                SendChunks(files[i].Value.Length, (chunk, chunks) => new CaptureChunkEventArgs(chunk, chunks));
                File.WriteAllBytes(Path.Combine(outputDirectory, files[i].Key), files[i].Value);
            }
            return Result.Ok();
        }

        public async Task<Result> StartCaptureAcc(int captureSeconds, CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail(NotConnectedError);
            if (Device.AccCaptureRunning)
                return Result.Fail("Accelerometer capture is already running");
            if (captureSeconds <= 0)
                return Result.Fail("Capture time must be positive");
            Device.AccCaptureRunning = true;
            Device.AccCaptured.Clear();
            return Result.Ok();
        }

        /// <summary>Ends the capture: the samples the device measured become the captured data.</summary>
        public async Task<Result> StopCaptureAcc(CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail(NotConnectedError);
            if (!Device.AccCaptureRunning)
                return Result.Fail("Accelerometer capture is not running");
            Device.AccCaptureRunning = false;
            Device.AccCaptured.AddRange(Device.AccSamples);
            return Result.Ok();
        }

        public async Task<Result> UploadAccData(string outputDirectory, CancellationToken cancellationToken)
        {
            if (!SessionOpen)
                return Result.Fail(NotConnectedError);
            if (Device.AccCaptureRunning)
                return Result.Fail("Accelerometer capture is still running");
            string path = Path.Combine(outputDirectory, $"acc_{Device.Imei}_{DateTime.Now:yyyyMMdd_HHmmss}.csv");
            try
            {
                File.WriteAllLines(path, new[] { "x,y,z" }.Concat(Device.AccCaptured.Select(s => string.Join(",", s))));
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return Result.Fail(e.Message);
            }
            return Result.Ok();
        }
    }
}

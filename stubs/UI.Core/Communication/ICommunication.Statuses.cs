// Stand-in for UI.Core's device link interface: statuses, GSM counters, memory card, captures, outputs, server check, locks, iButtons.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using SerialPortWrapper;
using UI.Core.Communication.Models;
using UI.Core.Conventions;

namespace UI.Core
{
    public partial interface ICommunication
    {
        Task<Result<List<ResponseValue>>> OnGetInternalStatus(CancellationToken cancellationToken);

        Task<Result<List<ResponseValue>>> OnGetExtendedStatusGroup(ExtendedStatusDataGroups groups, CancellationToken cancellationToken);

        Task<Result<List<ResponseValue>>> OnGetIoStatus(CancellationToken cancellationToken);

        Task<Result> OnFormatMicroSd(CancellationToken cancellationToken);

        Task<Result> OnResetSentData(CancellationToken cancellationToken);

        Task<Result> OnResetReceivedData(CancellationToken cancellationToken);

        Task<Result> OnResetSentSms(CancellationToken cancellationToken);

        Task<Result> OnResetReceivedSms(CancellationToken cancellationToken);

        /// <summary>Captures the device log for the given time; the value is the log text.</summary>
        Task<Result<string>> CaptureLog(TimeSpan captureTime, CancellationToken cancellationToken);

        /// <summary>Reads the device's dump files into the folder.</summary>
        Task<Result> CaptureDump(string outputDirectory, CancellationToken cancellationToken);

        Task<Result> StartCaptureAcc(int captureSeconds, CancellationToken cancellationToken);

        Task<Result> StopCaptureAcc(CancellationToken cancellationToken);

        /// <summary>Writes the last accelerometer capture as a CSV file into the folder.</summary>
        Task<Result> UploadAccData(string outputDirectory, CancellationToken cancellationToken);

        Task<Result> ToggleOnDout(int id, CancellationToken cancellationToken);

        Task<Result> ToggleOffDout(int id, CancellationToken cancellationToken);

        Task<Result> OnCheckTsmConnection(CancellationToken cancellationToken);

        Task<Result<List<ushort>>> OnGetLvCanProgramNumbers(CancellationToken cancellationToken);

        Task<Result> ExecuteLockCommand(TstLock tstLock, AdvancedCommand.CommandId commandId, CancellationToken cancellationToken);

        Task<Result<List<ulong>>> GetLoginIds(CancellationToken cancellationToken);
    }
}

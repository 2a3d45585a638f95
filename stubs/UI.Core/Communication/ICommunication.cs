// Stand-in for UI.Core's device link interface (CommandExecutor implements it).
// Namespace UI.Core: callers reach it with `using UI.Core;` only.
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using SerialPortWrapper;
using UI.Core.Communication;
using UI.Core.Communication.Requests;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Device;
using XmlConfiguration = Configuration.Generator.Shared.XmlModels.Configuration;

namespace UI.Core
{
    public partial interface ICommunication
    {
        Task<Result> OnConnectAsyncCommand(CancellationToken cancellationToken, bool waitForDevice);

        Task<Result> OnDisconnectAsyncCommand(CancellationToken cancellationToken);

        Task<Result<DeviceInfo>> OnGetDeviceInfoFromPort(string port, ConnectionType connectionType, CancellationToken cancellationToken = default);

        Task<Result<DeviceInfo>> OnGetDeviceInfo(CancellationToken cancellationToken);

        Task<Result<KeywordInfo>> GetKeywordStatus(CancellationToken cancellationToken);

        Task<Result<KeywordInfo>> GetKeywordStatus(string port, bool updateStatus, CancellationToken cancellationToken);

        Task<Result<KeywordInfo>> EnterKeyword(string keyword, CancellationToken cancellationToken);

        Task<Result<string>> OnGetUnlockCode(string port, CancellationToken cancellationToken);

        Task<Result<KeywordInfo>> UnlockDevice(string code, CancellationToken cancellationToken);

        Task<Result<KeywordInfo>> SetKeyword(string keyword, string keywordRepeat, CancellationToken cancellationToken);

        Task<Result<KeywordInfo>> ChangeKeyword(string oldKeyword, string newKeyword, CancellationToken cancellationToken);

        Task<Result<KeywordInfo>> RemoveKeyword(CancellationToken cancellationToken);

        Task<Result<AdvancedResponse>> GetSingleParameterData(DeviceStatusParameterId parameterId, CancellationToken cancellationToken);

        Task<Result<AdvancedResponse>> GetIccidBindStatus(CancellationToken cancellationToken);

        Task<Result<AdvancedResponse>> BindIccid(string activationCode, CancellationToken cancellationToken);

        Task<Result<AdvancedResponse>> UnlockIccid(string activationCode, CancellationToken cancellationToken);

        Task<Result<Dictionary<int, object>>> OnReadConfigurationAsyncCommand(CancellationToken cancellationToken);

        Task<Result> OnStoreConfigurationAsyncCommand(Dictionary<int, object> changes, CancellationToken cancellationToken);

        Task<Result> OnStoreConfigurationToFileAsyncCommand(Result<XmlConfiguration> configuration, string path, CancellationToken cancellationToken);

        Task<Result> OnResetToDefaultAsyncCommand(CancellationToken cancellationToken);

        Task<Result> OnReadRecordsAsyncCommand(FileInfo file, CancellationToken cancellationToken, bool deleteRecords);

        Task<Result> OnRebootAsyncCommand(CancellationToken cancellationToken);
    }
}

// Stand-in for UI.Core's reply to a SIM PIN operation: whether the SIM took it and the device's message.
namespace UI.Core.Communication
{
    public class SimOperationInfo
    {
        public SimOperationInfo(bool success, string result)
        {
            Success = success;
            Result = result;
        }

        public bool Success { get; }

        public string Result { get; }
    }
}

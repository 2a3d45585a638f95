// Stand-in for UI.Core's reply parsers: each takes the value out of an advanced reply, failing when the reply holds another kind.
using Jalterex.Functional;
using UI.Core.Helpers.Enums;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    /// <summary>The converted value of the parameter read.</summary>
    public static class SingleParameterDataResponseParser
    {
        public static Result<object> GetValue(AdvancedResponse response)
        {
            return response?.Value is StatusData data
                ? Result.Ok(data.ConvertedValue)
                : Result.Fail<object>("The reply holds no parameter data");
        }
    }

    public static class IccidBindStatusResponseParser
    {
        public static Result<IccidBindStatus> GetValue(AdvancedResponse response)
        {
            return response?.Value is IccidBindStatus status
                ? Result.Ok(status)
                : Result.Fail<IccidBindStatus>("The reply holds no ICCID bind status");
        }
    }

    public static class IccidBindResponseParser
    {
        public static Result<IccidBindReturnCode> GetValue(AdvancedResponse response)
        {
            return response?.Value is bool accepted
                ? Result.Ok(accepted ? IccidBindReturnCode.Success : IccidBindReturnCode.Failed)
                : Result.Fail<IccidBindReturnCode>("The reply holds no ICCID bind answer");
        }
    }

    public static class IccidUnlockResponseParser
    {
        public static Result<IccidUnlockReturnCode> GetValue(AdvancedResponse response)
        {
            return response?.Value is bool accepted
                ? Result.Ok(accepted ? IccidUnlockReturnCode.Success : IccidUnlockReturnCode.Failed)
                : Result.Fail<IccidUnlockReturnCode>("The reply holds no ICCID unlock answer");
        }
    }
}

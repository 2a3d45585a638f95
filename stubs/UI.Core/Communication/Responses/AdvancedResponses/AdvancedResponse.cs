// Stand-in for UI.Core's reply to an advanced (single parameter, ICCID) command: the value the device answered with.
namespace UI.Core.Communication.Responses.AdvancedResponses
{
    public class AdvancedResponse
    {
        public AdvancedResponse(object value)
        {
            Value = value;
        }

        /// <summary>A StatusData for a parameter read, an IccidBindStatus for a binding status, a bool (code accepted) for bind and unlock.</summary>
        public object Value { get; }
    }
}

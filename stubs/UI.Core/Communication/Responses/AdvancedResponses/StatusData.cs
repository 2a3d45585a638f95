// Stand-in for UI.Core's status value: one status as the device sends it (raw bytes) and as read (converted value).
namespace UI.Core.Communication.Responses.AdvancedResponses
{
    public class StatusData
    {
        public StatusData(object convertedValue, byte[] byteValue = null)
        {
            ConvertedValue = convertedValue;
            ByteValue = byteValue;
        }

        public object ConvertedValue { get; }

        public byte[] ByteValue { get; }
    }
}

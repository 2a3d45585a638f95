// Stand-in for SerialPortWrapper's response pair: one key (status id, address...) with its value.
namespace SerialPortWrapper
{
    public struct ResponseValue
    {
        public ResponseValue(object key, object value)
        {
            Key = key;
            Value = value;
        }

        public object Key { get; }

        public object Value { get; }

        public static bool operator ==(ResponseValue left, ResponseValue right) => Equals(left.Key, right.Key) && Equals(left.Value, right.Value);

        public static bool operator !=(ResponseValue left, ResponseValue right) => !(left == right);

        public override bool Equals(object obj) => obj is ResponseValue other && this == other;

        public override int GetHashCode() => (Key?.GetHashCode() ?? 0) ^ (Value?.GetHashCode() ?? 0);
    }
}

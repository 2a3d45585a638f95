// Stand-in for UI.Core's dynamic properties: one typed, notifying value per device parameter, with its default and last stored value.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace UI.Core.Factory.DynamicProperties
{
    public abstract class NotifyingObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        protected bool Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(name);
            return true;
        }
    }

    /// <summary>A parameter's value; <see cref="IsChanged"/> while it differs from the value last committed (read from or stored to the device).</summary>
    public abstract class DynamicPropertyBase : NotifyingObject
    {
        private object _committed;

        protected DynamicPropertyBase(int parameterId)
        {
            ParameterId = parameterId;
        }

        public int ParameterId { get; }

        public abstract object GetValue();

        /// <summary>Takes a value of any type or its invariant text and converts it to the property's type.</summary>
        public abstract void SetValue(object value);

        public abstract void ResetToDefault();

        public bool IsChanged => !Equals(GetValue(), _committed);

        public void Commit() => _committed = GetValue();
    }

    public class DynamicProperty<T> : DynamicPropertyBase
    {
        private T _value;

        public DynamicProperty(int parameterId, T defaultValue) : base(parameterId)
        {
            Default = defaultValue;
            _value = defaultValue;
        }

        public T Default { get; }

        public T Value
        {
            get => _value;
            set => Set(ref _value, value);
        }

        public override object GetValue() => Value;

        public override void SetValue(object value) => Value = Convert(value);

        public override void ResetToDefault() => Value = Default;

        public static T Convert(object value)
        {
            if (value is T typed) return typed;
            if (value == null || (value is string text && text.Length == 0 && typeof(T) != typeof(string))) return default(T);
            return (T)System.Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public class ByteDynamicProperty : DynamicProperty<byte>
    {
        public ByteDynamicProperty(int parameterId, byte defaultValue) : base(parameterId, defaultValue) { }
    }

    public class UInt16DynamicProperty : DynamicProperty<ushort>
    {
        public UInt16DynamicProperty(int parameterId, ushort defaultValue) : base(parameterId, defaultValue) { }
    }

    public class Int32DynamicProperty : DynamicProperty<int>
    {
        public Int32DynamicProperty(int parameterId, int defaultValue) : base(parameterId, defaultValue) { }
    }

    public class UInt32DynamicProperty : DynamicProperty<uint>
    {
        public UInt32DynamicProperty(int parameterId, uint defaultValue) : base(parameterId, defaultValue) { }
    }

    public class DoubleDynamicProperty : DynamicProperty<double>
    {
        public DoubleDynamicProperty(int parameterId, double defaultValue) : base(parameterId, defaultValue) { }
    }

    public class StringDynamicProperty : DynamicProperty<string>
    {
        public StringDynamicProperty(int parameterId, string defaultValue) : base(parameterId, defaultValue ?? string.Empty) { }
    }

    /// <summary>One choice of a selection control: the text shown and the value it stores.</summary>
    public class SelectableDynamicPropertyBase<T> : NotifyingObject
    {
        private bool _isWarning;

        public SelectableDynamicPropertyBase(string text)
        {
            Text = text;
        }

        public string Text { get; }

        /// <summary>Parameter id (as text) the choice belongs to.</summary>
        public string Key { get; set; }

        public string CollectionName { get; set; }

        public T Value { get; set; }

        public bool IsWarning
        {
            get => _isWarning;
            set => Set(ref _isWarning, value);
        }

        public override string ToString() => Text;
    }
}

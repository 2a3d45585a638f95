using System.Windows;
using Configuration.Generator;
using Jalterex.WPF.Base;
using UI.Core;

namespace NORBETRA.Configurator.DeviceInternalStatuses
{
    /// <summary>
    /// One displayable status line, made of a localisation key name, its value, its group and its
    /// visibility. Each change raises a property notification for binding.
    /// </summary>
    public class InternalStatus : Model
    {
        private Visibility _visibility;
        private InternalStatusGroup _group;
        private object _value;
        private string _name;
        private string _toolTip;

        public Visibility Visibility { get => _visibility; set => SetProperty(ref _visibility, value); }

        public InternalStatusGroup Group { get => _group; set => SetProperty(ref _group, value); }

        public object Value { get => _value; set => SetProperty(ref _value, value); }

        public string Name { get => _name; set => SetProperty(ref _name, value); }

        public string ToolTip { get => _toolTip; set => SetProperty(ref _toolTip, value); }

        /// <summary>
        /// Statuses without a value start collapsed, so they stay hidden until the mapper fills and
        /// shows them.
        /// </summary>
        public InternalStatus()
        {
            Visibility = Visibility.Collapsed;
        }

        public InternalStatus(string name, InternalStatusGroup group)
        {
            Visibility = Visibility.Collapsed;
            Group = group;
            Name = name;
            // The tooltip key is derived from the name, for example "status.firmware_version"
            // gives "status.firmware_version.tooltip".
            ToolTip = Name + ".tooltip";
        }

        public InternalStatus(string name, object value)
        {
            Visibility = Visibility.Visible;
            Name = name;
            Value = value;
            ToolTip = Name + ".tooltip";
        }

        public InternalStatus(string name, object value, InternalStatusGroup group)
        {
            Visibility = Visibility.Visible;
            Group = group;
            Name = name;
            Value = value;
            ToolTip = Name + ".tooltip";
        }

        /// <summary>
        /// Shallow copy. Value is shared by reference, so a mutable value object is seen by both
        /// instances.
        /// </summary>
        public InternalStatus Clone()
        {
            return new InternalStatus
            {
                Value = Value,
                Group = Group,
                ToolTip = ToolTip,
                Visibility = Visibility,
                Name = Name
            };
        }
    }
}

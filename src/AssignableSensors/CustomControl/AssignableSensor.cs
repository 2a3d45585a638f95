/*
 * Observable sensor entry for a selectable list. Each property raises a change notification
 * through SetProperty, so bindings and the owning collection see edits to the name, id, selectable
 * and visible flags.
 */
using Jalterex.WPF.Base;

namespace NORBETRA.Configurator.AssignableSensors.CustomControl
{
    public class AssignableSensor : Model
    {
        private string _name;
        private string _id;
        private bool _isSelectable;
        private bool _isVisible;

        public AssignableSensor(string name, string id, bool isSelectable, bool isVisible)
        {
            Name = name;
            Id = id;
            IsSelectable = isSelectable;
            IsVisible = isVisible;
        }

        /// <summary>
        /// Uses the id as the display name too, so new AssignableSensor("7", true, true) gets Name
        /// and Id both set to "7".
        /// </summary>
        public AssignableSensor(string id, bool isSelectable, bool isVisible)
            : this(id, id, isSelectable, isVisible)
        { }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }
        
        public string Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        public bool IsSelectable
        {
            get => _isSelectable;
            set => SetProperty(ref _isSelectable, value);
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }
    }
}

using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Configuration.Generator.Shared.XmlModels;
using Jalterex.WPF.Base;
using Jalterex.WPF.Base.UserControls.StateSwitch;
using UI.Core.Controls;
using UI.Core.Factory.Controls;

namespace NORBETRA.Configurator.IO
{
    /// <summary>
    /// One row of the I/O page: the I/O's name, its priority switch (one state item per priority
    /// choice, the checked one being the priority's value), its other parameters and its last read value.
    /// </summary>
    public class IoTrackItem : Model
    {
        private object _value;

        public IoTrackItem(IoItem ioItem, PriorityControl priority, ObservableCollection<ControlBase> controls, Action<StateItemBase, IoItem, IoTrackItem> onItemMouseUp)
        {
            Name = new IoTrackItemName(ioItem.IoId.ToString(CultureInfo.InvariantCulture), ioItem.Name);
            Priority = priority;
            Controls = controls;
            // A click only reports the state item; the page's callback decides whether to check it.
            ItemMouseUpCommand = new RelayCommand<StateItemBase>(stateItem => onItemMouseUp(stateItem, ioItem, this));
            if (priority == null)
            {
                return;
            }
            foreach (var choice in priority.Configuration.CollectionConfiguration.CollectionItems)
            {
                var stateItem = new StateItemBase { State = choice.Value };
                stateItem.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == nameof(StateItemBase.IsChecked) && stateItem.IsChecked)
                    {
                        priority.UpdateValue(stateItem.State);
                    }
                };
                States.Add(stateItem);
            }
            priority.Property.PropertyChanged += (s, a) => ShowPriority();
            ShowPriority();
        }

        public IoTrackItemName Name { get; }

        public PriorityControl Priority { get; }

        public ObservableCollection<StateItemBase> States { get; } = new ObservableCollection<StateItemBase>();

        public ObservableCollection<ControlBase> Controls { get; }

        public RelayCommand<StateItemBase> ItemMouseUpCommand { get; }

        /// <summary>The I/O's value as the device last reported it.</summary>
        public object Value
        {
            get { return _value; }
            set { SetProperty(ref _value, value); }
        }

        private void ShowPriority()
        {
            int priority = Convert.ToInt32(Priority.Property.GetValue(), CultureInfo.InvariantCulture);
            foreach (StateItemBase stateItem in States.Where(x => x.IsChecked != (x.State == priority)))
            {
                stateItem.IsChecked = stateItem.State == priority;
            }
        }
    }

    /// <summary>
    /// An I/O's name; PropertyId is its I/O id as text, the value geozones store to depend on it.
    /// </summary>
    public class IoTrackItemName
    {
        public IoTrackItemName(string propertyId, string text)
        {
            PropertyId = propertyId;
            Text = text;
        }

        public string PropertyId { get; }

        public string Text { get; }

        public override string ToString() => Text;
    }
}

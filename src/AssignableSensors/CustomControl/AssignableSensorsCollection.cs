/*
 * Holds an observable list of sensors seeded with a non-selectable "Select ID" placeholder and a
 * sensor "0". It raises a change notification for the whole list whenever items are added or
 * removed, or when an added item's property changes. Added items get a property-changed
 * subscription, and removed items lose it unless their id is "0".
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Jalterex.WPF.Base;

namespace NORBETRA.Configurator.AssignableSensors.CustomControl
{
    public class AssignableSensorsCollection : ViewModel
    {
        private ObservableCollection<AssignableSensor> _assignableSensors;

        public AssignableSensorsCollection()
        {
            var assignableSensors = new ObservableCollection<AssignableSensor>
            {
                new AssignableSensor("Select ID", "-1", false, true),
                new AssignableSensor("0", "0", true, true)
            };
            AssignableSensors = assignableSensors;

            // The handler is attached after the two seed items are added, so only items added
            // later are subscribed to.
            this.AssignableSensors.CollectionChanged += AssignableSensors_CollectionChanged;
        }

        private void AssignableSensors_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove are handled; Replace, Move and Reset raise no notification.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (AssignableSensor newitem in e.NewItems)
                    {
                        newitem.PropertyChanged += AssignableSensor_PropertyChanged;
                    }
                    OnPropertyChanged(nameof(AssignableSensors));
                    break;
                    
                case NotifyCollectionChangedAction.Remove:
                    foreach (AssignableSensor olditem in e.OldItems)
                    {
                        // An item with Id "0" stays subscribed after it is removed.
                        if (!olditem.Id.Equals("0", StringComparison.OrdinalIgnoreCase))
                        {
                            olditem.PropertyChanged -= AssignableSensor_PropertyChanged;
                        }
                    }
                    OnPropertyChanged(nameof(AssignableSensors));
                    break;
            }
        }

        private void AssignableSensor_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(AssignableSensors));
        }
        
        public ObservableCollection<AssignableSensor> AssignableSensors
        {
            get => _assignableSensors;
            set => SetProperty(ref _assignableSensors, value);
        }
    }
}

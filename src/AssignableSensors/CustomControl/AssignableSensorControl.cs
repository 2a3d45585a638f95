/*
 * Provides a WPF control that wraps a templated combo box for choosing a sensor id from a list of
 * AssignableSensor items. When a sensor is chosen, it is marked unselectable and hidden, and the
 * previously chosen one is made selectable and visible again. Setting Ids swaps the list the
 * control watches and rebinds the combo box. The combo box's Text is bound two-way to Value, and
 * each change to Value selects the matching sensor and updates these flags. A sensor added to the
 * list is reselected when its id equals the current text. Id "0" is never hidden or restored.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using UI.Core.Helpers.Extensions;

namespace NORBETRA.Configurator.AssignableSensors.CustomControl
{
    [TemplatePart(Name = "ComboBox", Type = typeof(ComboBox))]
    public class AssignableSensorControl : System.Windows.Controls.Control
    {
        /// <summary>
        /// Starts as an empty collection so the combo box can be bound before Ids is ever set.
        /// </summary>
        private ObservableCollection<AssignableSensor> _localIds;
        private ComboBox _comboBoxElement;

        public AssignableSensorControl()
        {
            _localIds = new ObservableCollection<AssignableSensor>();
            // Makes WPF look up the default style and template keyed by this control's type.
            DefaultStyleKey = typeof(AssignableSensorControl);
        }

        public override void OnApplyTemplate()
        {
            // The as-cast yields null when the template has no combo box part of that name, and
            // the setter then wires nothing.
            ComboBoxElement = GetTemplateChild("ComboBox") as ComboBox;
        }

        public ComboBox ComboBoxElement
        {
            get => _comboBoxElement;
            set
            {
                // Detaches the key handler and all bindings from the previous combo box so a
                // replaced template part stops updating this control.
                if (_comboBoxElement != null)
                {
                    _comboBoxElement.KeyUp -= OnKeyUp;
                    BindingOperations.ClearAllBindings(_comboBoxElement);
                }

                _comboBoxElement = value;

                if (_comboBoxElement != null)
                {
                    _comboBoxElement.KeyUp += OnKeyUp;
                    // Points the combo box at the current local list; a later change to Ids points
                    // it at the new list.
                    _comboBoxElement.ItemsSource = _localIds;

                    // With the PropertyChanged trigger, every edit of the combo box text writes
                    // Value at once, which runs OnValueChanged and UpdateValue.
                    var binding = new Binding("Value")
                    {
                        Source = this,
                        Mode = BindingMode.TwoWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                        NotifyOnSourceUpdated = true,
                        NotifyOnTargetUpdated = true,
                        NotifyOnValidationError = true
                    };

                    _comboBoxElement.SetBinding(ComboBox.TextProperty, binding);
                }
            }
        }

        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            // Relies on the list holding at least two items. Empty or "0" text is replaced by the
            // item at index 1 with the text forced to "0", and the key is marked handled.
            if (string.IsNullOrEmpty(ComboBoxElement.Text) || ComboBoxElement.Text.Equals("0"))
            {
                ComboBoxElement.SelectedItem = _localIds[1];
                ComboBoxElement.Text = "0";
                e.Handled = true;
            }
        }

        public static readonly DependencyProperty IdsProperty = DependencyProperty.Register("Ids",
            typeof(ObservableCollection<AssignableSensor>), typeof(AssignableSensorControl),
            new FrameworkPropertyMetadata(OnIdsChanged));
        
        private static void OnIdsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var targetAssignableSensorControl = d as AssignableSensorControl;

            if (targetAssignableSensorControl == null) return;
            
            var collection = e.NewValue as ObservableCollection<AssignableSensor>;

            // A null new value is ignored, so clearing Ids leaves the control on its previous
            // list.
            if (collection == null) return;

            targetAssignableSensorControl.UpdateItemsSource(collection);
        }

        public ObservableCollection<AssignableSensor> Ids
        {
            get => (ObservableCollection<AssignableSensor>) GetValue(IdsProperty);
            set => SetValue(IdsProperty, value);
        }

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(string),
            typeof(AssignableSensorControl), new FrameworkPropertyMetadata("", OnValueChanged));

        public string Value
        {
            get => (string) GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var targetAssignableSensorControl = d as AssignableSensorControl;

            if (targetAssignableSensorControl == null) return;

            // A null value, as from a binding whose source is null, counts as "".
            targetAssignableSensorControl.UpdateValue(e.NewValue?.ToString() ?? "", e.OldValue?.ToString() ?? "");
        }

        private void UpdateItemsSource(ObservableCollection<AssignableSensor> newCollection)
        {
            // Unsubscribes from the old list first so it no longer drives this control. Removing
            // again before adding keeps a single handler even when the same collection is set
            // twice.
            _localIds.CollectionChanged -= LocalIds_CollectionChanged;
            _localIds = newCollection;

            if (ComboBoxElement != null) ComboBoxElement.ItemsSource = _localIds;

            _localIds.CollectionChanged -= LocalIds_CollectionChanged;
            _localIds.CollectionChanged += LocalIds_CollectionChanged;
        }

        private void LocalIds_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Before the template is applied there is no combo box to select in yet.
            if (ComboBoxElement == null) return;

            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var newItem in e.NewItems)
                {
                    var newSensor = newItem as AssignableSensor;

                    if (newSensor == null) continue;

                    var oldSensorValue = ComboBoxElement.Text;

                    // Force is needed here because the previous id equals the new sensor's id,
                    // which the unforced path would skip. For example, text "5" and an added
                    // sensor "5": sensor 5 is first shown, then hidden, and Value becomes "5".
                    if (newSensor.Id.Equals(oldSensorValue))
                    {
                        ComboBoxElement.SelectedValue = newSensor.Id;
                        UpdateSensorsCollection(oldSensorValue, newSensor, true);
                    }
                    else
                    {
                        // Writes the text read before this item back into the combo box.
                        ComboBoxElement.Text = oldSensorValue;
                    }
                }
            }
        }

        private void UpdateValue(string newValue, string oldValue)
        {
            if (ComboBoxElement == null) return;

            var sensor = _localIds.FirstOrDefault(x => x.Id.Equals(newValue, StringComparison.Ordinal));

            // "-1" is never selected even when a sensor has that id; it falls through to showing
            // the raw text.
            if (sensor != null && !newValue.Equals("-1", StringComparison.Ordinal))
            {
                ComboBoxElement.SelectedValue = sensor.Id;
                // Hiding the chosen sensor sets Value to its id, which already equals Value here.
                // A dependency property raises no change callback for an equal value, so this does
                // not recurse.
                UpdateSensorsCollection(oldValue, sensor);

                return;
            }

            // With no match, the selection is cleared but the typed text is kept, and the
            // previously chosen sensor becomes available again.
            ComboBoxElement.SelectedValue = "";
            ComboBoxElement.Text = newValue;
            ShowUnselectedSensor(oldValue);
        }

        private void UpdateSensorsCollection(string previousSensorId, AssignableSensor selectedSensor,
            bool forceCollectionUpdate = false)
        {
            // Reselecting the sensor that is already chosen changes no flags unless forced.
            if (!forceCollectionUpdate && selectedSensor.Id.Equals(previousSensorId, StringComparison.Ordinal))
                return;

            ShowUnselectedSensor(previousSensorId);
            HideSelectedSensor(selectedSensor);
        }

        private void ShowUnselectedSensor(string previousSensorId)
        {
            if (previousSensorId.Equals("0")) return;

            // SingleOrDefault throws if two sensors share the id.
            _localIds.SingleOrDefault(x => x.Id.Equals(previousSensorId, StringComparison.Ordinal))
                .IfNotNull(x =>
                {
                    x.IsSelectable = true;
                    x.IsVisible = true;
                });
        }

        private void HideSelectedSensor(AssignableSensor selectedSensor)
        {
            if (selectedSensor.Id.Equals("0", StringComparison.Ordinal)) return;

            selectedSensor.IsSelectable = false;
            selectedSensor.IsVisible = false;
            // Keeps Value in step with the selection made in the combo box.
            Value = selectedSensor.Id;
        }
    }
}

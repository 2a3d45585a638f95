/*
 * Describes one geofence zone as a bindable model whose settings are editor controls (switches,
 * number boxes, a combo box, a text box, a polygon shape and IO dependencies) rather than plain
 * values. The zone keeps a zero-based Id and a one-based HumanReadableId, both set in the
 * constructor. The coordinate, radius, shape type and polygon setters hook the new object's change
 * event, so an edit inside it is re-announced as a change of the zone property itself. Reset puts
 * every assigned control back to its default and turns Zoom off.
 */
using Jalterex.WPF.Base;
using UI.Core;
using UI.Core.Factory;
using UI.Core.Factory.Controls;

namespace NORBETRA.Configurator.Geofencing
{
    public class Geozone : Model
    {
        private ushort _id;
        private int _humanReadableId;
        private StateSwitchControl _priority;
        private StateSwitchControl _eventType;
        private StateSwitchControl _eventOnly;
        private IntegerUpDownControl _frameBorder;
        private StateSwitchControl _overspeeding;
        private bool _isSelected;
        private DoubleUpDownControl _x1;
        private DoubleUpDownControl _x2;
        private DoubleUpDownControl _y1;
        private DoubleUpDownControl _y2;
        private IntegerUpDownControl _radius;
        private StateSwitchControl _shapeType;
        private IntegerUpDownControl _maxAllowedSpeed;
        private StateSwitchControl _doutCtrl;
        private StateSwitchControl _geoDoutEvent;
        private IntegerUpDownControl _doutOnDuration;
        private IntegerUpDownControl _doutOffDuration;
        private ComboBoxControl _sendSmsTo;
        private TextBoxControl _smsText;
        private PolygonShape _polygonShape;
        private IntegerUpDownControl _delay;
        private bool _zoom;
        private IoDependencyControl _ioDependencyControl;

        /// <summary>
        /// HumanReadableId is computed in int arithmetic, so id 0 gives 1 and id 65535 gives 65536
        /// without wrapping; later assignments to Id do not update it.
        /// </summary>
        public Geozone(ushort id)
        {
            Id = id;
            HumanReadableId = id + 1;
        }

        public ushort Id
        {
            get { return _id; }
            set { SetProperty(ref _id, value, nameof(Id)); }
        }

        public int HumanReadableId
        {
            get { return _humanReadableId; }
            set { SetProperty(ref _humanReadableId, value, nameof(HumanReadableId)); }
        }

        /// <summary>
        /// Priority, EventType, EventOnly, FrameBorder and Overspeeding only store and notify when
        /// the control is replaced; edits inside these controls raise no zone-level change, unlike
        /// X1 through ShapeType and PolygonShape.
        /// </summary>
        public StateSwitchControl Priority
        {
            get { return _priority; }
            set { SetProperty(ref _priority, value, nameof(Priority)); }
        }

        public StateSwitchControl EventType
        {
            get { return _eventType; }
            set { SetProperty(ref _eventType, value, nameof(EventType)); }
        }

        public StateSwitchControl EventOnly
        {
            get { return _eventOnly; }
            set { SetProperty(ref _eventOnly, value, nameof(EventOnly)); }
        }

        public IntegerUpDownControl FrameBorder
        {
            get { return _frameBorder; }
            set { SetProperty(ref _frameBorder, value, nameof(FrameBorder)); }
        }

        public StateSwitchControl Overspeeding
        {
            get { return _overspeeding; }
            set { SetProperty(ref _overspeeding, value, nameof(Overspeeding)); }
        }

        /// <summary>
        /// Plain flag with no control behind it; Reset leaves it as it is.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value, nameof(IsSelected)); }
        }

        /// <summary>
        /// The callback passed to SetProperty subscribes to the new control's inner Property, and
        /// every change there raises PropertyChanged for X1 on the zone, so listeners of the zone
        /// see edits typed into the box.
        /// </summary>
        public DoubleUpDownControl X1
        {
            get { return _x1; }
            set { SetProperty(ref _x1, value, () => {
                _x1.Property.PropertyChanged += (s, a) => { OnPropertyChanged(nameof(X1)); };
            }, nameof(X1)); }
        }

        /// <summary>
        /// Same forwarding as X1: changes in the control's Property are re-raised as a change of
        /// X2.
        /// </summary>
        public DoubleUpDownControl X2
        {
            get { return _x2; }
            set
            {
                SetProperty(ref _x2, value, () => {
                    _x2.Property.PropertyChanged += (s, a) => { OnPropertyChanged(nameof(X2)); };
                }, nameof(X2));
            }
        }

        public DoubleUpDownControl Y1
        {
            get { return _y1; }
            set
            {
                SetProperty(ref _y1, value, () => {
                    _y1.Property.PropertyChanged += (s, a) => { OnPropertyChanged(nameof(Y1)); };
                }, nameof(Y1));
            }
        }

        public DoubleUpDownControl Y2
        {
            get { return _y2; }
            set
            {
                SetProperty(ref _y2, value, () => {
                    _y2.Property.PropertyChanged += (s, a) => { OnPropertyChanged(nameof(Y2)); };
                }, nameof(Y2));
            }
        }

        /// <summary>
        /// Radius, like the coordinates and ShapeType, forwards edits inside its control as a
        /// zone-level change named after the property.
        /// </summary>
        public IntegerUpDownControl Radius
        {
            get { return _radius; }
            set
            {
                SetProperty(ref _radius, value, () => {
                    _radius.Property.PropertyChanged += (s, a) => { OnPropertyChanged(nameof(Radius)); };
                }, nameof(Radius));
            }
        }

        public StateSwitchControl ShapeType
        {
            get { return _shapeType; }
            set
            {
                SetProperty(ref _shapeType, value, () => {
                    _shapeType.Property.PropertyChanged += (s, a) => { OnPropertyChanged(nameof(ShapeType)); };
                }, nameof(ShapeType));
            }
        }

        /// <summary>
        /// From here through IoDependencyControl, only PolygonShape forwards inner edits; the other
        /// setters just store the control and notify on replacement.
        /// </summary>
        public IntegerUpDownControl MaxAllowedSpeed
        {
            get { return _maxAllowedSpeed; }
            set { SetProperty(ref _maxAllowedSpeed, value, nameof(MaxAllowedSpeed)); }
        }

        public StateSwitchControl DoutCtrl
        {
            get { return _doutCtrl; }
            set { SetProperty(ref _doutCtrl, value, nameof(DoutCtrl)); }
        }

        public StateSwitchControl GeoDoutEvent
        {
            get { return _geoDoutEvent; }
            set { SetProperty(ref _geoDoutEvent, value, nameof(GeoDoutEvent)); }
        }

        public IntegerUpDownControl DoutOnDuration
        {
            get { return _doutOnDuration; }
            set { SetProperty(ref _doutOnDuration, value, nameof(DoutOnDuration)); }
        }

        public IntegerUpDownControl DoutOffDuration
        {
            get { return _doutOffDuration; }
            set { SetProperty(ref _doutOffDuration, value, nameof(DoutOffDuration)); }
        }

        public ComboBoxControl SendSmsTo
        {
            get { return _sendSmsTo; }
            set { SetProperty(ref _sendSmsTo, value, nameof(SendSmsTo)); }
        }

        public TextBoxControl SmsText
        {
            get { return _smsText; }
            set { SetProperty(ref _smsText, value, nameof(SmsText)); }
        }

        /// <summary>
        /// Here the subscription is on the shape object's own PropertyChanged rather than on an
        /// inner Property, so any property change of the polygon is re-raised as PolygonShape.
        /// </summary>
        public PolygonShape PolygonShape
        {
            get { return _polygonShape; }
            set { SetProperty(ref _polygonShape, value, () => {
                _polygonShape.PropertyChanged += (s, a) => { OnPropertyChanged(nameof(PolygonShape)); };
            }, nameof(PolygonShape)); }
        }

        public IntegerUpDownControl Delay
        {
            get { return _delay; }
            set { SetProperty(ref _delay, value, nameof(Delay)); }
        }

        /// <summary>
        /// Plain flag rather than a control; Reset sets it back to false.
        /// </summary>
        public bool Zoom {
            get { return _zoom; }
            set { SetProperty(ref _zoom, value, nameof(Zoom)); }
        }

        /// <summary>
        /// Reset does not reset this control as a whole but the IoProperty of each of its Items.
        /// </summary>
        public IoDependencyControl IoDependencyControl {
            get { return _ioDependencyControl; }
            set { SetProperty(ref _ioDependencyControl, value, nameof(IoDependencyControl)); }
        }

        /// <summary>
        /// Each control is null-checked first, so a zone with only some controls assigned can still
        /// be reset; unassigned ones are skipped. Id, HumanReadableId and IsSelected are not
        /// touched, so a reset zone keeps its identity and selection.
        /// </summary>
        public void Reset() {
            if (Priority != null)
            {
                Priority.ResetToDefault();
            }
            if (EventType != null)
            {
                EventType.ResetToDefault();
            }
            if (EventOnly != null)
            {
                EventOnly.ResetToDefault();
            }
            if (FrameBorder != null)
            {
                FrameBorder.ResetToDefault();
            }
            if (ShapeType != null)
            {
                // If resetting changes a control's inner Property, the handlers hooked in the
                // ShapeType, Radius, X1, Y1, X2 and Y2 setters raise those zone property changes
                // during Reset.
                ShapeType.ResetToDefault();
            }
            if (Radius != null)
            {
                Radius.ResetToDefault();
            }
            if (X1 != null)
            {
                X1.ResetToDefault();
            }
            if (Y1 != null)
            {
                Y1.ResetToDefault();
            }
            if (X2 != null)
            {
                X2.ResetToDefault();
            }
            if (Y2 != null)
            {
                Y2.ResetToDefault();
            }
            if (Overspeeding != null)
            {
                Overspeeding.ResetToDefault();
            }
            if (MaxAllowedSpeed != null)
            {
                MaxAllowedSpeed.ResetToDefault();
            }
            if (DoutCtrl != null)
            {
                DoutCtrl.ResetToDefault();
            }
            if (GeoDoutEvent != null)
            {
                GeoDoutEvent.ResetToDefault();
            }
            if (DoutOnDuration != null)
            {
                DoutOnDuration.ResetToDefault();
            }
            if (DoutOffDuration != null)
            {
                DoutOffDuration.ResetToDefault();
            }
            if (SendSmsTo != null)
            {
                SendSmsTo.ResetToDefault();
            }
            if (SmsText != null)
            {
                SmsText.ResetToDefault();
            }
            // Resetting the polygon can likewise surface as a PolygonShape change through the
            // handler hooked in its setter.
            if (PolygonShape != null)
            {
                PolygonShape.ResetToDefault();
            }
            if (Delay != null)
            {
                Delay.ResetToDefault();
            }
            if (IoDependencyControl != null)
            {
                // Only IoDependencyControl itself is null-checked; the loop expects Items and each
                // item's IoProperty to be set.
                foreach (var item in IoDependencyControl.Items)
                {
                    item.IoProperty.ResetToDefault();
                }
            }
            // Set through the property rather than the field, so the change goes through
            // SetProperty like any other edit.
            Zoom = false;
        }
    }
}

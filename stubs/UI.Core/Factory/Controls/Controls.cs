// Stand-in for UI.Core's generated controls: plain, WPF-free control models, each bound to its parameter's property in the vault.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using Configuration.Generator.Shared.XmlModels;
using UI.Core.Factory.Controls.Models;
using UI.Core.Factory.DynamicProperties;
using UI.Core.Localization;

namespace UI.Core.Factory.Controls
{
    public abstract class ControlBase : NotifyingObject, ILocalizable
    {
        protected ControlBase(UiControl configuration, DynamicPropertyBase property)
        {
            Configuration = configuration;
            Property = property;
        }

        public UiControl Configuration { get; }

        /// <summary>The parameter's value; null for controls that hold none (groups, labels, tables).</summary>
        public DynamicPropertyBase Property { get; }

        public int ParameterId => Property?.ParameterId ?? Configuration?.ParameterId ?? 0;
        public string Label => Configuration?.Label;
        public string Units => Configuration?.Units;

        public string TooltipLocalizationKey => "tooltip." + ParameterId;
        public string UnlocalizedValue => Label;
        public object[] Params => new object[] { ParameterId };

        public void UpdateValue(object value) => Property?.SetValue(value);

        public void ResetToDefault() => Property?.ResetToDefault();

        /// <summary>The vault property of the parameter, defaulting to <paramref name="defaultValue"/> when the configuration gives no default.</summary>
        protected static DynamicPropertyBase PropertyOf(int parameterId, UiControl configuration, object defaultValue = null)
            => PropertyVault.Default.GenerateProperty(parameterId, configuration.ParameterType, string.IsNullOrEmpty(configuration.Default)
                ? System.Convert.ToString(defaultValue, System.Globalization.CultureInfo.InvariantCulture)
                : configuration.Default);
    }

    public class StateSwitchControl : SelectionControlBase
    {
        public StateSwitchControl(UiControl configuration, DynamicPropertyBase property) : base(configuration, property) { }

        /// <summary>A geozone field: parameter <paramref name="parameterId"/>, shaped by <paramref name="configuration"/>, with a default when it gives none.</summary>
        public static StateSwitchControl CreateGeoFencing(int parameterId, UiControl configuration, object defaultValue = null)
        {
            return new StateSwitchControl(configuration, PropertyOf(parameterId, configuration, defaultValue));
        }
    }

    public class StateSwitchMaskedControl : StateSwitchControl
    {
        public StateSwitchMaskedControl(UiControl configuration, DynamicPropertyBase property) : base(configuration, property) { }
    }

    public class ComboBoxControl : SelectionControlBase
    {
        public ComboBoxControl(UiControl configuration, DynamicPropertyBase property) : base(configuration, property) { }

        public static ComboBoxControl Create(int parameterId, UiControl configuration)
            => new ComboBoxControl(configuration, PropertyOf(parameterId, configuration));
    }

    public class ListControl : SelectionControlBase
    {
        public ListControl(UiControl configuration, DynamicPropertyBase property) : base(configuration, property) { }
    }

    /// <summary>A sensor id picked from the sensors the device reports; the parameter holds the id's text.</summary>
    public class SensorIdControl : ControlBase
    {
        public SensorIdControl(UiControl configuration, DynamicPropertyBase property) : base(configuration, property) { }
    }

    public class IntegerUpDownControl : ControlBase
    {
        public IntegerUpDownControl(UiControl configuration, DynamicPropertyBase property) : base(configuration, property) { }

        public string Min => Configuration.Min;
        public string Max => Configuration.Max;
        public string Increment => Configuration.Increment;

        public static IntegerUpDownControl Create(int parameterId, UiControl configuration, object defaultValue = null)
        {
            return new IntegerUpDownControl(configuration, PropertyOf(parameterId, configuration, defaultValue));
        }
    }

    public class DoubleUpDownControl : ControlBase
    {
        public DoubleUpDownControl(UiControl configuration, DynamicPropertyBase property) : base(configuration, property) { }

        public string Min => Configuration.Min;
        public string Max => Configuration.Max;
        public string Increment => Configuration.Increment;

        public static DoubleUpDownControl Create(int parameterId, UiControl configuration)
            => new DoubleUpDownControl(configuration, PropertyOf(parameterId, configuration));
    }

    public class TextBoxControl : ControlBase
    {
        public TextBoxControl(UiControl configuration, DynamicPropertyBase property) : base(configuration, property) { }

        public static TextBoxControl Create(int parameterId, UiControl configuration, string defaultValue = null)
        {
            return new TextBoxControl(configuration, PropertyOf(parameterId, configuration, defaultValue));
        }
    }

    public class TextBoxMaskedControl : TextBoxControl
    {
        public TextBoxMaskedControl(UiControl configuration, DynamicPropertyBase property) : base(configuration, property) { }
    }

    /// <summary>Level-sensor (LLS) parameter group: its nested parameters, and the sensor's level (I/O <see cref="IoId"/>) while read online.</summary>
    public class LlsControl : GroupBoxControl
    {
        private object _level;

        public LlsControl(UiControl configuration, IEnumerable<ControlBase> controls) : base(configuration, controls) { }

        public int IoId => Configuration.IoId;

        public object Level
        {
            get => _level;
            set => Set(ref _level, value);
        }
    }

    public class GroupBoxControl : ControlBase
    {
        public GroupBoxControl(UiControl configuration, IEnumerable<ControlBase> controls) : base(configuration, null)
        {
            Controls = new ObservableCollection<ControlBase>(controls);
        }

        public ObservableCollection<ControlBase> Controls { get; }
    }

    /// <summary>Fixed text in a table cell.</summary>
    public class TableLabelControl : ControlBase
    {
        public TableLabelControl(UiControl configuration) : base(configuration, null) { }

        public override string ToString() => Label;
    }

    /// <summary>A table: its nested controls laid out <see cref="UiControl.Columns"/> per row, each cell holding its control.</summary>
    public class TableControl : ControlBase
    {
        public TableControl(UiControl configuration, IList<ControlBase> cells) : base(configuration, null)
        {
            int columns = configuration.Columns > 0 ? configuration.Columns : 1;
            DataTable = new DataTable();
            for (int column = 0; column < columns && column < cells.Count; column++)
                DataTable.Columns.Add(cells[column].Label ?? column.ToString(System.Globalization.CultureInfo.InvariantCulture), cells[column].GetType());
            for (int start = 0; start < cells.Count; start += columns)
                DataTable.Rows.Add(cells.Skip(start).Take(columns).Cast<object>().ToArray());
        }

        public int PresetId => Configuration.PresetId;

        public DataTable DataTable { get; }
    }

    /// <summary>One I/O choice of a geozone: which I/O the zone depends on.</summary>
    public class IoDependencyItem
    {
        public IoDependencyItem(ComboBoxControl ioProperty)
        {
            IoProperty = ioProperty;
        }

        public ComboBoxControl IoProperty { get; }
    }

    /// <summary>A geozone's I/O choices: itemCount consecutive parameters, each choosing one I/O by its id.</summary>
    public class IoDependencyControl
    {
        public ObservableCollection<IoDependencyItem> Items { get; } = new ObservableCollection<IoDependencyItem>();

        public static IoDependencyControl Create(int itemCount, IEnumerable<IoItem> ioItems, CollectionConfiguration collectionConfiguration, int startId)
        {
            var control = new IoDependencyControl();
            for (int i = 0; i < itemCount; i++)
            {
                var configuration = new UiControl { ParameterId = startId + i, ParameterType = "Int32", Default = "0" };
                var comboBox = new ComboBoxControl(configuration, PropertyVault.Default.GenerateProperty(configuration));
                foreach (IoItem ioItem in ioItems)
                    comboBox.Collection.Add(new SelectableDynamicPropertyBase<int>(ioItem.Name) { Key = configuration.ParameterId.ToString(System.Globalization.CultureInfo.InvariantCulture), CollectionName = collectionConfiguration?.Name, Value = ioItem.IoId });
                control.Items.Add(new IoDependencyItem(comboBox));
            }
            return control;
        }
    }
}

// Stand-in for UI.Core's control generation: builds the control models of a page from its configured UiControls.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Configuration.Generator;
using Configuration.Generator.Shared.Types;
using Configuration.Generator.Shared.XmlModels;
using UI.Core.Controls;

namespace UI.Core.Factory.Controls
{
    public static class Generators
    {
        public static ObservableCollection<ControlBase> GenerateControls(this ICollection<UiControl> uiControls, IConfigurationProvider configurationProvider)
            => new ObservableCollection<ControlBase>((uiControls ?? new List<UiControl>()).Select(Generate));

        /// <summary>The control with the parameter id, searched through groups too; null when none.</summary>
        public static ControlBase FindControl(this IEnumerable<ControlBase> controls, int parameterId)
        {
            foreach (ControlBase control in controls)
            {
                if (control.Property != null && control.ParameterId == parameterId) return control;
                if (control is GroupBoxControl group && group.Controls.FindControl(parameterId) is ControlBase nested) return nested;
            }
            return null;
        }

        private static ControlBase Generate(UiControl uiControl)
        {
            switch (uiControl.Type)
            {
                case ControlType.GroupBox: return new GroupBoxControl(uiControl, uiControl.NestedControls.Select(Generate));
                case ControlType.Lls: return new LlsControl(uiControl, uiControl.NestedControls.Select(Generate));
                case ControlType.Table: return new TableControl(uiControl, uiControl.NestedControls.Select(Generate).ToList());
                case ControlType.TableLabel: return new TableLabelControl(uiControl);
            }
            var property = PropertyVault.Default.GenerateProperty(uiControl);
            switch (uiControl.Type)
            {
                case ControlType.TextBox: return new TextBoxControl(uiControl, property);
                case ControlType.TextBoxMasked: return new TextBoxMaskedControl(uiControl, property);
                case ControlType.ComboBox: return new ComboBoxControl(uiControl, property);
                case ControlType.AssignableSensor: return new SensorIdControl(uiControl, property);
                case ControlType.StateSwitch: return new StateSwitchControl(uiControl, property);
                case ControlType.StateSwitchMasked: return new StateSwitchMaskedControl(uiControl, property);
                case ControlType.DoubleUpDown: return new DoubleUpDownControl(uiControl, property);
                case ControlType.Priority: return new PriorityControl(uiControl, property);
                case ControlType.List: return new ListControl(uiControl, property);
                default: return new IntegerUpDownControl(uiControl, property);
            }
        }
    }
}

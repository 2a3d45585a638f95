// Stand-in for the configuration engine's control kinds: which control the generator builds for a UiControl.
namespace Configuration.Generator.Shared.Types
{
    public enum ControlType
    {
        TextBox,
        TextBoxMasked,
        ComboBox,
        StateSwitch,
        StateSwitchMasked,
        IntegerUpDown,
        DoubleUpDown,
        Priority,
        List,
        GroupBox,
        Lls,
        AssignableSensor,
        Table,
        TableLabel
    }
}

// Stand-in for UI.Core's preset request kinds: load a preset into a table or save the table as one.
namespace UI.Core.Helpers.Enums
{
    public enum PresetNotification
    {
        Load,
        Save
    }
}

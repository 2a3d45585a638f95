// Stand-in for UI.Core's localisation types: what a tooltip translates and the help it leads to.
namespace UI.Core.Localization
{
    /// <summary>Something with a translatable tooltip.</summary>
    public interface ILocalizable
    {
        string TooltipLocalizationKey { get; }
        string UnlocalizedValue { get; }
        object[] Params { get; }
    }

    /// <summary>Help for one item, raised with F1 from its tooltip.</summary>
    public class HelpObject
    {
        public string Header { get; set; }
        public string Body { get; set; }
    }

    /// <summary>A translated tooltip entry.</summary>
    public class ToolTipObject
    {
        public string Id { get; set; }
        public string ToolTipHeader { get; set; }
        public string ToolTipBody { get; set; }
        public string Description { get; set; }
        public HelpObject HelpObject { get; set; }
        public bool InfoAvailable => !string.IsNullOrEmpty(ToolTipHeader) || !string.IsNullOrEmpty(ToolTipBody);
        public bool Parameterless => string.IsNullOrEmpty(Id);
        public bool HaveDescription => !string.IsNullOrEmpty(Description);
    }
}

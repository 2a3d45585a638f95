// Stand-in for the configuration engine's dynamic-table preset model (one preset file = one serialized Preset).
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Configuration.Generator.Shared.XmlModels.Presets
{
    /// <summary>
    /// Cell values for the table whose PresetId is Id, and parameter changes asked for on load.
    /// Name is the preset file's name.
    /// </summary>
    public class Preset
    {
        [XmlAttribute] public int Id { get; set; }
        [XmlIgnore] public string Name { get; set; }

        [XmlElement("Cell")]
        public List<Cell> Cells { get; set; } = new List<Cell>();

        public PresetChanges Changes { get; set; }
    }

    public class Cell
    {
        [XmlAttribute] public int Row { get; set; }
        [XmlAttribute] public int Column { get; set; }
        [XmlAttribute] public string Value { get; set; }
    }

    /// <summary>
    /// Other parameters the preset sets, confirmed by the user with Message.
    /// </summary>
    public class PresetChanges
    {
        [XmlAttribute] public string Message { get; set; }

        [XmlElement("Parameter")]
        public List<PresetParameterToChange> Parameters { get; set; } = new List<PresetParameterToChange>();
    }

    public class PresetParameterToChange
    {
        [XmlAttribute] public int Id { get; set; }
        [XmlAttribute] public string ToValue { get; set; }
    }
}

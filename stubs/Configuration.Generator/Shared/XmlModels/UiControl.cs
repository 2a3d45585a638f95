// Stand-in for the configuration engine's control model: one parameter control, or a group of them.
using System.Collections.Generic;
using System.Xml.Serialization;
using Configuration.Generator.Shared.Types;

namespace Configuration.Generator.Shared.XmlModels
{
    public class UiControl
    {
        [XmlAttribute] public ControlType Type { get; set; }
        [XmlAttribute] public int ParameterId { get; set; }

        /// <summary>
        /// Byte, UInt16, Int32, UInt32, Double or String (any case).
        /// </summary>
        [XmlAttribute] public string ParameterType { get; set; }
        [XmlAttribute] public string Label { get; set; }
        [XmlAttribute] public string Default { get; set; }
        [XmlAttribute] public string Min { get; set; }
        [XmlAttribute] public string Max { get; set; }
        [XmlAttribute] public string Increment { get; set; }
        [XmlAttribute] public string Units { get; set; }

        /// <summary>
        /// Name of a shared list the control takes its choices from.
        /// </summary>
        [XmlAttribute] public string SourceBindToList { get; set; }

        /// <summary>
        /// Bluetooth 4.0 connection number, and the service or characteristic the parameter holds.
        /// </summary>
        [XmlAttribute] public int Connection { get; set; }
        [XmlAttribute] public string Service { get; set; }
        [XmlAttribute] public string Characteristic { get; set; }

        /// <summary>
        /// Table controls: presets id, and number of nested controls per row.
        /// </summary>
        [XmlAttribute] public int PresetId { get; set; }
        [XmlAttribute] public int Columns { get; set; }

        /// <summary>
        /// Level-sensor controls: I/O id of the sensor's level.
        /// </summary>
        [XmlAttribute] public int IoId { get; set; }

        public CollectionConfiguration CollectionConfiguration { get; set; }

        [XmlElement("UiControl")]
        public List<UiControl> NestedControls { get; set; } = new List<UiControl>();
    }

    /// <summary>
    /// Named list of choices (text shown, value stored).
    /// </summary>
    public class CollectionConfiguration
    {
        [XmlAttribute] public string Name { get; set; }

        [XmlElement("Item")]
        public List<CollectionItem> CollectionItems { get; set; } = new List<CollectionItem>();
    }

    public class CollectionItem
    {
        [XmlAttribute] public string Text { get; set; }
        [XmlAttribute] public int Value { get; set; }
    }
}

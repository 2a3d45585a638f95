// Stand-in for the configuration engine's page models: one class per page kind the menu builds.
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Configuration.Generator.Shared.XmlModels
{
    /// <summary>
    /// A page that is shown only while a parameter holds one of the listed values.
    /// </summary>
    public interface IVisibilityConfiguration
    {
        VisibilityDependency VisibilityDependency { get; }
    }

    public class VisibilityDependency
    {
        [XmlAttribute] public int ParameterId { get; set; }

        /// <summary>
        /// Comma-separated values of the parameter for which the page is visible.
        /// </summary>
        [XmlAttribute] public string Values { get; set; }
    }

    public abstract class ViewConfigurationBase : IVisibilityConfiguration
    {
        [XmlAttribute] public int Id { get; set; }
        [XmlAttribute] public string Name { get; set; }
        public VisibilityDependency VisibilityDependency { get; set; }
    }

    /// <summary>
    /// A page made of generated controls.
    /// </summary>
    public class ViewConfiguration : ViewConfigurationBase
    {
        [XmlElement("UiControl")]
        public List<UiControl> UiControls { get; set; } = new List<UiControl>();
    }

    public class BluetoothConfiguration : ViewConfiguration
    {
    }

    public class Bluetooth40Configuration : ViewConfiguration
    {
    }

    public class DallasConfiguration : ViewConfiguration
    {
    }

    public class IbuttonLogScenarioConfiguration : ViewConfiguration
    {
    }

    public class Rs232Rs485Configuration : ViewConfiguration
    {
    }

    public class IoConfiguration : ViewConfigurationBase
    {
        [XmlAttribute] public string WikiUrl { get; set; }
        [XmlAttribute] public bool Visible { get; set; } = true;

        /// <summary>
        /// The items are external (CAN/OBD/FMS/tachograph) data rather than the device's own I/O.
        /// </summary>
        [XmlAttribute] public bool ExternalData { get; set; }

        /// <summary>
        /// Hex mask of the extended status groups the external items belong to; empty for none.
        /// </summary>
        [XmlAttribute] public string CommandMask { get; set; }

        [XmlElement("IoItem")]
        public List<IoItem> IoItems { get; set; } = new List<IoItem>();
    }

    public class IoItem
    {
        [XmlAttribute] public int IoId { get; set; }
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Units { get; set; }
        [XmlAttribute] public bool CodecExtended { get; set; }

        /// <summary>
        /// The item's priority parameter; when set, its id carries the item's status.
        /// </summary>
        [XmlElement("Priority")]
        public UiControl PriorityUiControl { get; set; }

        /// <summary>
        /// The item's other parameters (operand, levels, event only, averaging...).
        /// </summary>
        [XmlElement("UiControl")]
        public List<UiControl> UiControls { get; set; } = new List<UiControl>();
    }
}

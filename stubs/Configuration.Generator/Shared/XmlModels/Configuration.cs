// Stand-in for the configuration engine's root model: one spec file is this class serialized with XmlSerializer.
//
// Spec file format (every spec under Brand.Configurations.<Family>.Specs.* or <dir>/<Family>/Specs/):
//
//   <Configuration Version="1.0.0" HwVersion="NB920" SpecId="1" SpecName="" FmType="NORBETRA920"
//                  Title="NORBETRA920 base" WikiUrl="https://...">
//     <Keyword ParameterId="..." ParameterType="String" Max="10" />      optional, UiControl shape
//     <TstLock ParameterStartId="..." LockCount="5">                     optional
//       <CollectionConfiguration Name="..."><Item Text="..." Value="0" />...</CollectionConfiguration>
//     </TstLock>
//     <Rules><Rule ParameterId="..." Value="..." TargetParameterId="..." TargetValue="..." /></Rules>
//     <Views>   pages, in any order (the menu sorts them by Id); element name = page kind:
//       <View Id="" Name="">UiControl...</View>                  generated page (GeneratedViewModel)
//       <Bluetooth Id="" Name="">UiControl...</Bluetooth>         also Bluetooth40, Dallas, IbuttonLogScenario, Rs232Rs485
//       <Io Id="" Name="" WikiUrl="" Visible="true" ExternalData="false" CommandMask="">
//         <IoItem IoId="" Name="" Units="" CodecExtended="false"><Priority .../>UiControl...</IoItem>
//       </Io>
//       <Geofencing Id="" Name=""><OutputControl .../><GeozoneCollection Count="" StartId="" Offset="">
//         <Priority/> <GenerateEvent/> ... UiControl shapes, <IoDependency/>, <Polygon/>, <Delay/>
//       </GeozoneCollection></Geofencing>
//       Any page may hold <VisibilityDependency ParameterId="" Values="1,2" /> (shown only for those values).
//     </Views>
//   </Configuration>
//
//   UiControl: <UiControl Type="TextBox|ComboBox|StateSwitch|IntegerUpDown|DoubleUpDown|GroupBox|Lls|Table|..."
//     ParameterId="" ParameterType="Byte|UInt16|Int32|UInt32|Double|String" Label="" Default="" Min="" Max=""
//     Increment="" Units="" SourceBindToList="" Connection="" Service="" Characteristic="" PresetId="" Columns="">
//     <CollectionConfiguration .../> and nested <UiControl .../> children.
//   A spec with SpecId above 1 is a keyed variant of the base spec (SpecName names it).
//   Identity of a spec = hardware version + software version + spec id.
//
// Preset file format (Brand *Presets.*.xml, see Presets/Preset.cs): the file name is the preset's name;
//   <Preset Id="<table PresetId>"><Cell Row="0" Column="1" Value="5" />...
//     <Changes Message="asked before loading"><Parameter Id="113" ToValue="1" /></Changes></Preset>
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Configuration.Generator.Shared.XmlModels
{
    /// <summary>
    /// One configuration: the header that identifies it and the pages the menu builds.
    /// </summary>
    [XmlRoot("Configuration")]
    public class Configuration
    {
        [XmlAttribute] public string Version { get; set; }
        [XmlAttribute] public string HwVersion { get; set; }
        [XmlAttribute] public int SpecId { get; set; } = 1;
        [XmlAttribute] public string SpecName { get; set; }
        [XmlAttribute] public string FmType { get; set; }
        [XmlAttribute] public string Title { get; set; }
        [XmlAttribute] public string WikiUrl { get; set; }

        public UiControl Keyword { get; set; }

        [XmlElement("TstLock")]
        public TstLockConfiguration TstLockConfiguration { get; set; }

        [XmlElement("Rules")]
        public RulesConfiguration RulesConfiguration { get; set; } = new RulesConfiguration();

        [XmlArray("Views")]
        [XmlArrayItem("View", typeof(ViewConfiguration))]
        [XmlArrayItem("Bluetooth", typeof(BluetoothConfiguration))]
        [XmlArrayItem("Bluetooth40", typeof(Bluetooth40Configuration))]
        [XmlArrayItem("Dallas", typeof(DallasConfiguration))]
        [XmlArrayItem("IbuttonLogScenario", typeof(IbuttonLogScenarioConfiguration))]
        [XmlArrayItem("Rs232Rs485", typeof(Rs232Rs485Configuration))]
        [XmlArrayItem("Io", typeof(IoConfiguration))]
        [XmlArrayItem("Geofencing", typeof(GeofencingConfiguration))]
        public List<ViewConfigurationBase> GeneratedViewsList { get; set; } = new List<ViewConfigurationBase>();

        [XmlIgnore]
        public List<IoConfiguration> IoConfigurations => GeneratedViewsList.OfType<IoConfiguration>().ToList();

        [XmlIgnore]
        public List<GeofencingConfiguration> GeofencingConfigurations => GeneratedViewsList.OfType<GeofencingConfiguration>().ToList();
    }

    /// <summary>
    /// Locks of the lock accessory: LockCount locks, three parameters each from ParameterStartId.
    /// </summary>
    public class TstLockConfiguration
    {
        [XmlAttribute] public int ParameterStartId { get; set; }
        [XmlAttribute] public int LockCount { get; set; }
        public CollectionConfiguration CollectionConfiguration { get; set; }
    }

    public class RulesConfiguration
    {
        [XmlElement("Rule")]
        public List<Rule> Rules { get; set; } = new List<Rule>();
    }

    /// <summary>
    /// When parameter ParameterId takes Value, parameter TargetParameterId is set to TargetValue.
    /// </summary>
    public class Rule
    {
        [XmlAttribute] public int ParameterId { get; set; }
        [XmlAttribute] public string Value { get; set; }
        [XmlAttribute] public int TargetParameterId { get; set; }
        [XmlAttribute] public string TargetValue { get; set; }
    }
}

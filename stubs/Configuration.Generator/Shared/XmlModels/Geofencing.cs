// Stand-in for the configuration engine's geofencing page model.
using System.Xml.Serialization;

namespace Configuration.Generator.Shared.XmlModels
{
    public class GeofencingConfiguration : ViewConfigurationBase
    {
        [XmlAttribute] public string WikiUrl { get; set; }
        public UiControl OutputControl { get; set; }
        public GeozoneCollection GeozoneCollection { get; set; }
    }

    /// <summary>
    /// Count zones; zone i owns the parameters from StartId + i * Offset, one per field in order.
    /// </summary>
    public class GeozoneCollection
    {
        [XmlAttribute] public int Count { get; set; }
        [XmlAttribute] public int StartId { get; set; }
        [XmlAttribute] public int Offset { get; set; }

        public UiControl Priority { get; set; }
        public UiControl GenerateEvent { get; set; }
        public UiControl EventualRecords { get; set; }
        public UiControl FrameBorder { get; set; }
        public UiControl ShapeType { get; set; }
        public UiControl Radius { get; set; }
        public UiControl LongitudeX1 { get; set; }
        public UiControl LatitudeY1 { get; set; }
        public UiControl LongitudeX2 { get; set; }
        public UiControl LatitudeY2 { get; set; }
        public UiControl Overspeeding { get; set; }
        public UiControl MaxSpeed { get; set; }
        public UiControl DoutCtrl { get; set; }
        public UiControl GeoDoutEvent { get; set; }
        public UiControl DoutOnDuration { get; set; }
        public UiControl DoutOffDuration { get; set; }
        public UiControl SendSmsTo { get; set; }
        public UiControl SmsText { get; set; }

        public IoDependencyConfiguration IoDependency { get; set; }
        public PolygonConfiguration Polygon { get; set; }
        public DelayConfiguration Delay { get; set; }
    }

    /// <summary>
    /// ItemCount I/O choices per zone, from the I/O page named DependentIoViewName.
    /// </summary>
    public class IoDependencyConfiguration
    {
        [XmlAttribute] public int ItemCount { get; set; }
        [XmlAttribute] public int StartId { get; set; }
        [XmlAttribute] public string DependentIoViewName { get; set; }
        public CollectionConfiguration CollectionConfiguration { get; set; }
    }

    /// <summary>
    /// Polygon points of each zone: version 0 shares the rectangle corners, version 1 has its own
    /// PointsCount points from StartId + zone * Offset.
    /// </summary>
    public class PolygonConfiguration
    {
        [XmlAttribute] public int Version { get; set; }
        [XmlAttribute] public int PointsCount { get; set; }
        [XmlAttribute] public int StartId { get; set; }
        [XmlAttribute] public int Offset { get; set; }
    }

    public class DelayConfiguration
    {
        [XmlAttribute] public int StartId { get; set; }
        [XmlAttribute] public int Offset { get; set; }
        [XmlAttribute] public string ParameterType { get; set; }
        [XmlAttribute] public string Increment { get; set; }
        [XmlAttribute] public string Default { get; set; }
        [XmlAttribute] public string Min { get; set; }
        [XmlAttribute] public string Max { get; set; }
        [XmlAttribute] public string Units { get; set; }
    }
}

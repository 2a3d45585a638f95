namespace NORBETRA.Configurator.Geofencing
{
    /// <summary>
    /// The values of a geozone's ShapeType parameter.
    /// </summary>
    public enum GeozoneType : byte
    {
        Circle = 0,
        Rectangle = 1,
        Polygon = 2
    }
}

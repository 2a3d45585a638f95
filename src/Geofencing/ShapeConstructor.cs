using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Map;
using DevExpress.Xpf.Map;
using Jalterex.MapControl.Shapes;

namespace NORBETRA.Configurator.Geofencing
{
    /// <summary>
    /// Builds the map shape of a geozone from its parameters. A circle's Width is its diameter in
    /// kilometres (the zone's Radius is in metres); a rectangle spans X1..X2 and Y2..Y1.
    /// </summary>
    public class ShapeConstructor
    {
        private const double KilometresPerDegree = 111.32;

        /// <summary>The zone's shape from its ShapeType and coordinates; null for an unknown type.</summary>
        public MapShape CreateMapGeometry(Geozone geozone)
        {
            switch (ShapeTypeOf(geozone))
            {
                case GeozoneType.Circle:
                    double diameter = Value(geozone.Radius.Property.GetValue()) * 2 / 1000;
                    return new MapEllipse { Center = new GeoPoint(Value(geozone.Y1.Property.GetValue()), Value(geozone.X1.Property.GetValue())), Width = diameter, Height = diameter };
                case GeozoneType.Rectangle:
                    double x1 = Value(geozone.X1.Property.GetValue());
                    double y1 = Value(geozone.Y1.Property.GetValue());
                    double x2 = Value(geozone.X2.Property.GetValue());
                    double y2 = Value(geozone.Y2.Property.GetValue());
                    return new MapRectangle { Location = new GeoPoint(y2, x1), Width = x2 - x1, Height = y1 - y2 };
                case GeozoneType.Polygon:
                    var polygon = new MapPolygon();
                    // Points left at 0, 0 are unused places of the zone's polygon.
                    foreach (PolygonCoordinate coordinate in geozone.PolygonShape.Coordinates)
                    {
                        var point = new GeoPoint(Value(coordinate.yCoordinate.Property.GetValue()), Value(coordinate.xCoordinate.Property.GetValue()));
                        if (point.Latitude != 0 || point.Longitude != 0)
                        {
                            polygon.Points.Add(point);
                        }
                    }
                    return polygon;
                default:
                    return null;
            }
        }

        /// <summary>
        /// A shape of the zone's (new) ShapeType covering the same area as the item's current shape:
        /// the bounding box of the old shape becomes the rectangle, the circle's diameter or the
        /// polygon's four corners. Null when the item shows no shape yet.
        /// </summary>
        public MapShape CreateMapGeometry(Geozone geozone, MapGeometryItem mapGeometryItem, int polygonVersion)
        {
            List<CoordPoint> corners = Corners(mapGeometryItem.MapShape);
            if (corners == null)
            {
                return null;
            }
            double west = corners.Min(p => p.GetX());
            double east = corners.Max(p => p.GetX());
            double south = corners.Min(p => p.GetY());
            double north = corners.Max(p => p.GetY());

            switch (ShapeTypeOf(geozone))
            {
                case GeozoneType.Circle:
                    double diameter = (north - south) * KilometresPerDegree;
                    return new MapEllipse { Center = new GeoPoint((north + south) / 2, (west + east) / 2), Width = diameter, Height = diameter };
                case GeozoneType.Rectangle:
                    return new MapRectangle { Location = new GeoPoint(south, west), Width = east - west, Height = north - south };
                case GeozoneType.Polygon:
                    var polygon = new MapPolygon();
                    polygon.Points.Add(new GeoPoint(north, west));
                    polygon.Points.Add(new GeoPoint(north, east));
                    polygon.Points.Add(new GeoPoint(south, east));
                    polygon.Points.Add(new GeoPoint(south, west));
                    return polygon;
                default:
                    return null;
            }
        }

        private static List<CoordPoint> Corners(MapShape mapShape)
        {
            switch (mapShape)
            {
                case MapEllipse ellipse:
                    double latitudeRadius = ellipse.Width / 2 / KilometresPerDegree;
                    double longitudeRadius = latitudeRadius / Math.Cos(ellipse.Center.GetY() * Math.PI / 180);
                    return new List<CoordPoint> { ellipse.Center.Offset(-longitudeRadius, -latitudeRadius), ellipse.Center.Offset(longitudeRadius, latitudeRadius) };
                case MapRectangle rectangle:
                    return new List<CoordPoint> { rectangle.Location, rectangle.Location.Offset(rectangle.Width, rectangle.Height) };
                case MapPolygon polygon when polygon.Points.Count > 0:
                    return polygon.Points.ToList();
                default:
                    return null;
            }
        }

        private static GeozoneType ShapeTypeOf(Geozone geozone) => (GeozoneType)Convert.ToByte(geozone.ShapeType.Property.GetValue());

        private static double Value(object value) => Convert.ToDouble(value);
    }
}

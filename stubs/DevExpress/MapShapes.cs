// Stand-in for DevExpress.Xpf.Map's shapes and map items: plain holders of their points, place and size (no drawing).
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using DevExpress.Map;

namespace DevExpress.Xpf.Map
{
    public class GeoPoint : CoordPoint
    {
        public GeoPoint(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public override double GetX() => Longitude;

        public override double GetY() => Latitude;

        public override CoordPoint Offset(double dx, double dy) => new GeoPoint(Latitude + dy, Longitude + dx);

        /// <summary>Reads "latitude, longitude" (comma, semicolon or space between, invariant number format).</summary>
        public static GeoPoint Parse(string text)
        {
            var parts = text.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return new GeoPoint(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0}, {1}", Latitude, Longitude);
    }

    public class CoordPointCollection : Collection<CoordPoint>
    {
    }

    public abstract class MapShape
    {
    }

    /// <summary>An ellipse around its centre; Width and Height are in kilometres.</summary>
    public class MapEllipse : MapShape
    {
        public CoordPoint Center { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public CoordPoint GetCenter() => Center;
    }

    /// <summary>A rectangle from its Location corner; Width and Height are in coordinate units.</summary>
    public class MapRectangle : MapShape
    {
        public CoordPoint Location { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public CoordPoint GetCenter() => Location.Offset(Width / 2, Height / 2);
    }

    public class MapPolygon : MapShape
    {
        public CoordPointCollection Points { get; } = new CoordPointCollection();
    }

    public class MapPushpin
    {
        public CoordPoint Location { get; set; }

        /// <summary>The template that draws the marker (a DataTemplate, held as object).</summary>
        public object MarkerTemplate { get; set; }
    }

    /// <summary>A map tile request, whose headers the handler may set.</summary>
    public class MapWebRequestEventArgs : EventArgs
    {
        public string Referer { get; set; }

        public string UserAgent { get; set; }
    }
}

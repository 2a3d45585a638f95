// Stand-in for DevExpress.Map's map coordinates: a point with an X (longitude) and a Y (latitude).
namespace DevExpress.Map
{
    public abstract class CoordPoint
    {
        public abstract double GetX();

        public abstract double GetY();

        /// <summary>A point of the same kind moved by dx, dy.</summary>
        public abstract CoordPoint Offset(double dx, double dy);
    }
}

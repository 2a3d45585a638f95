using System.Collections.ObjectModel;
using Configuration.Generator.Shared.XmlModels;
using Jalterex.WPF.Base;
using UI.Core.Factory.Controls;

namespace NORBETRA.Configurator.Geofencing
{
    /// <summary>
    /// The polygon points of one geozone. Each point owns two parameters, latitude then longitude,
    /// from StartId + zone * Offset.
    /// </summary>
    public class PolygonShape : Model
    {
        /// <summary>
        /// Version 0: the zone's Y1/X1 and Y2/X2 are the first two points, followed by PointsCount
        /// points of its own.
        /// </summary>
        public PolygonShape(int zone, PolygonConfiguration configuration, DoubleUpDownControl y1, DoubleUpDownControl x1, DoubleUpDownControl y2, DoubleUpDownControl x2)
        {
            Add(y1, x1);
            Add(y2, x2);
            AddPoints(zone, configuration);
        }

        /// <summary>
        /// Version 1: PointsCount points of its own.
        /// </summary>
        public PolygonShape(int zone, PolygonConfiguration configuration)
        {
            AddPoints(zone, configuration);
        }

        public ObservableCollection<PolygonCoordinate> Coordinates { get; } = new ObservableCollection<PolygonCoordinate>();

        public void ResetToDefault()
        {
            foreach (PolygonCoordinate coordinate in Coordinates)
            {
                coordinate.ResetToDefault();
            }
        }

        private void AddPoints(int zone, PolygonConfiguration configuration)
        {
            int parameterId = configuration.StartId + (zone * configuration.Offset);
            for (int i = 0; i < configuration.PointsCount; i++)
            {
                Add(Coordinate(parameterId + (i * 2)), Coordinate(parameterId + (i * 2) + 1));
            }
        }

        private static DoubleUpDownControl Coordinate(int parameterId)
        {
            return DoubleUpDownControl.Create(parameterId, new UiControl { ParameterId = parameterId, ParameterType = "Double", Default = "0" });
        }

        private void Add(DoubleUpDownControl y, DoubleUpDownControl x)
        {
            Coordinates.Add(new PolygonCoordinate(y, x, Coordinates.Count));
            y.Property.PropertyChanged += (s, a) => OnPropertyChanged(nameof(Coordinates));
            x.Property.PropertyChanged += (s, a) => OnPropertyChanged(nameof(Coordinates));
        }
    }
}

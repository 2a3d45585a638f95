/*
 * Holds the state behind the geofencing page: the zone list and the chosen zone, the shapes drawn
 * on the map, an output switch control, two counters about the polygon and a wiki link. Every
 * property except WikiUrl is stored through the base class's SetProperty together with its own
 * name. RefreshMapShapes raises a change for MapShapes by hand, so bound views re-read the shapes
 * even when the collection instance was not replaced.
 */
using System.Collections.ObjectModel;
using Jalterex.MapControl.Shapes;
using UI.Core;
using UI.Core.Factory;
using UI.Core.Factory.Controls;
using UI.Core.Interfaces;
using Jalterex.WPF.Base;

namespace NORBETRA.Configurator.Geofencing
{
    /// <summary>
    /// includes page related properties
    /// </summary>
    public class GeofencingModel : ConfigurableModelAbstract
    {
        private StateSwitchControl _outputControl;
        private ObservableCollection<Geozone> _zones;
        private ObservableCollection<MapGeometryItem> _mapShapes;
        private Geozone _selectedZone;
        private int _polygonPointsCount;
        /// <summary>
        /// Callers advance this counter; the model only stores it and notifies.
        /// </summary>
        private int _polygonVersion;

        /// <summary>
        /// Both collections start empty rather than null, so bindings and callers can add to Zones
        /// and MapShapes right away.
        /// </summary>
        public GeofencingModel() {
            Zones = new ObservableCollection<Geozone>();
            MapShapes = new ObservableCollection<MapGeometryItem>();
        }

        public StateSwitchControl OutputControl {
            get { return _outputControl; }
            set { SetProperty(ref _outputControl, value, nameof(OutputControl)); }
        }

        public ObservableCollection<Geozone> Zones
        {
            get { return _zones; }
            set { SetProperty(ref _zones, value, nameof(Zones)); }
        }

        public ObservableCollection<MapGeometryItem> MapShapes {
            get { return _mapShapes; }
            set { SetProperty(ref _mapShapes, value, nameof(MapShapes)); }
        }

        public Geozone SelectedZone
        {
            get { return _selectedZone; }
            set { SetProperty(ref _selectedZone, value, nameof(SelectedZone)); }
        }

        public int PolygonPointsCount {
            get { return _polygonPointsCount; }
            set
            {
                SetProperty(ref _polygonPointsCount, value, nameof(PolygonPointsCount));
            }
        }

        public int PolygonVersion
        {
            get { return _polygonVersion; }
            set { SetProperty(ref _polygonVersion, value, nameof(PolygonVersion)); }
        }

        /// <summary>
        /// OnPropertyChanged will refresh shapes
        /// </summary>
        public void RefreshMapShapes() {
            // ObservableCollection reports adds and removes but not changes inside its items, so
            // this name-based notification is what makes listeners re-read shapes that were edited
            // in place.
            OnPropertyChanged("MapShapes");
        }
        /// <summary>
        /// Plain auto-property: assigning it raises no change notification, unlike the other
        /// properties.
        /// </summary>
        public string WikiUrl { get; set; }
    }
}

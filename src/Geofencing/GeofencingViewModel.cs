/*
 * Turns a geofencing configuration into a list of editable geozones, each a set of parameter
 * controls whose IDs come from the zone index, and keeps those zones in step with shapes on a
 * DevExpress map. CreateControls builds the zones and selects the first. OnChangedInit then builds
 * one MapGeometryItem per zone and subscribes to zone changes, and OnMapLoaded fills in the drawn
 * shapes. Edits flow both ways: a shape drawn on the map writes coordinates, radius and shape type
 * into the zone's controls, and a zone property change rebuilds that zone's map shape, with the
 * change handler detached around the view model's own writes so they don't loop back. Both Zones
 * and MapShapes are indexed by zone Id, which works because CreateControls gives each zone its
 * list position as Id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using DevExpress.Map;
using NORBETRA.Configurator.Container;
using UI.Core.Factory.Controls;
using Configuration.Generator;
using Configuration.Generator.Shared.XmlModels;
using Configuration.Generator.Shared.XmlModels.Comparers;
using DevExpress.Xpf.Map;
using log4net;
using Jalterex.Functional;
using Jalterex.MapControl.Shapes;
using Jalterex.WPF.Base;
using UI.Core;
using UI.Core.Communication.Events.Notification;
using UI.Core.Interfaces;
using Unity;

namespace NORBETRA.Configurator.Geofencing
{
    public class GeofencingViewModel : ConfigurableViewModelAbstract<GeofencingConfiguration, GeofencingModel>
    {
        /// <summary>
        /// Raised with empty arguments by OnGeofencingViewLoaded when the view's loaded command
        /// runs.
        /// </summary>
        public event EventHandler OnViewLoaded;
        #region Global variables

        private readonly IConfigurationProvider _configurationProvider;
        /// <summary>
        /// One constructor shared by all zones; it converts zone values into map shapes and, in
        /// Zone_PropertyChanged, builds a shape of a newly chosen type.
        /// </summary>
        private readonly ShapeConstructor _shapeConstructor = new ShapeConstructor();
        /// <summary>
        /// Stored by CreateControls before any zone is built, because CreateGeozone and
        /// GetIoItemsFromIoConfiguration read the IO dependency through this field rather than
        /// through their parameter.
        /// </summary>
        private GeofencingConfiguration _configuration;
        private GeofencingModel _model;

        #endregion

        /// <summary>
        /// The configuration provider is resolved from the container here, so the container must be
        /// set up before this view model is created; Model exists before any command can run.
        /// </summary>
        public GeofencingViewModel()
        {
            Model = new GeofencingModel();

            GeofencingViewLoadedCommand = new RelayCommand(OnGeofencingViewLoaded);
            DeleteZoneCommand = new RelayCommand<int>(OnDeleteZone);
            ZoomToItem = new RelayCommand<ushort>(OnZoomToItem);
            ShapeAddedCommand = new RelayCommand<MapGeometryItem>(OnShapeAddedCommand);
            MapLoadedCommand = new RelayCommand(OnMapLoaded);
            SelectedGeometryCommand = new RelayCommand<MapGeometryItem>(OnSelectedGeometryCommand);
            _configurationProvider = DependencyFactory.Container.Resolve<IConfigurationProvider>();
            NavigateToUrl = new RelayCommand<string>(OnNavigateToUrl);
        }

        /// <summary>
        /// Only valid after OnChangedInit has created MapShapes; the item is found by zone Id, and
        /// the refresh is what makes the map act on the Zoom flag.
        /// </summary>
        private void OnZoomToItem(ushort geozoneId)
        {
            Model.MapShapes[geozoneId].Zoom = true;
            Model.RefreshMapShapes();
        }

        /// <summary>
        /// An Id that matches no zone returns silently. The zone stays in Zones; Reset is called on
        /// it only from the yes callback of the confirmation message.
        /// </summary>
        private void OnDeleteZone(int zoneId)
        {
            Geozone zone = Model.Zones.FirstOrDefault(x => x.Id == zoneId);
            if (zone == null)
            {
                return;
            }
            // The second callback is empty, so answering no leaves the zone unchanged.
            UI.Core.EventMessenger.Messenger.Instance.Send(CallbackNotificationEventArgs.YesNo("Do you realy want to delete this geozone", "Delete geozone", null, (s) =>
                {
                    zone.Reset();
                }, () =>
                {
                }));
        }

        public sealed override GeofencingModel Model { get { return _model; } set { SetProperty(ref _model, value); } }

        public RelayCommand GeofencingViewLoadedCommand { get; }

        public RelayCommand<ushort> ZoomToItem { get; }

        public RelayCommand<int> DeleteZoneCommand { get; }
        public RelayCommand<MapGeometryItem> ShapeAddedCommand { get; }
        public RelayCommand MapLoadedCommand { get; }
        public RelayCommand<MapGeometryItem> SelectedGeometryCommand { get; }
        public RelayCommand<string> NavigateToUrl { get; }


        /// <summary>
        /// A null GeozoneCollection fails before any state is touched. Otherwise the configuration
        /// is kept, polygon settings are read, IO items are looked up once and shared by every
        /// zone, and one zone is created per collection entry with the loop index as its Id.
        /// </summary>
        public Result CreateControls(GeofencingConfiguration configuration)
        {
            if (configuration.GeozoneCollection == null)
            {
                return Result.Fail("Empty geofencing configuration");
            }
            _configuration = configuration;
            Model.WikiUrl = configuration.WikiUrl;
            // Has to run before the loop, since CreateGeozone picks the polygon constructor from
            // Model.PolygonVersion.
            SetPolygonPointsCount(configuration);

            IEnumerable<IoItem> ioItems = new List<IoItem>();
            if (configuration.GeozoneCollection.IoDependency != null)
            {
                ioItems = GetIoItemsFromIoConfiguration();
            }

            for (int i = 0; i < configuration.GeozoneCollection.Count; i++)
            {
                // The SMS IDs are not contiguous across zones. For i from 0 to 4 the extra offset
                // is 0, so zone 4 gets 7025+4 = 7029; from 5 on it is 41, so zone 5 gets 7025+5+41
                // = 7071; from 50 the second test replaces it with 390, so zone 50 gets
                // 7025+50+390 = 7465. The SMS text ID follows the same steps from 8025, e.g. zone
                // 5 gets 8071.
                int additionalOffset = 0;
                if (i >= 5)
                {
                    additionalOffset = 41;
                }
                if (i >= 50)
                {
                    additionalOffset = 390;
                }

                const int smsEventsNumberIdOffset = 7025;
                const int smsTextOffset = 8025;

                int sendSmsToId = smsEventsNumberIdOffset + i + additionalOffset;
                int smsTextId = smsTextOffset + i + additionalOffset;
                Geozone zone = CreateGeozone(configuration, ioItems, sendSmsToId, smsTextId, i);
                Model.Zones.Add(zone);
            }
            if (configuration.OutputControl != null)
            {
                // A single control for the whole collection, using the configured ParameterId
                // rather than any per-zone ID.
                Model.OutputControl = StateSwitchControl.CreateGeoFencing(configuration.OutputControl.ParameterId, configuration.OutputControl
);
            }
            // The first zone starts selected, both through its own flag and as Model.SelectedZone.
            Geozone firstZone = Model.Zones.FirstOrDefault();
            firstZone.IsSelected = true;
            Model.SelectedZone = firstZone;

            return Result.Ok();
        }

        /// <summary>
        /// Every per-zone parameter ID starts from base = i * Offset + StartId plus a fixed step
        /// per field, from +0 for priority to +15 for the output off duration. For example with
        /// Offset 20 and StartId 100, zone 2 has base 140, so its radius is 145 and its X1 is 146.
        /// A field is only created when its configuration entry exists.
        /// </summary>
        private Geozone CreateGeozone(GeofencingConfiguration configuration, IEnumerable<IoItem> ioItems, int sendSmsToId, int smsTextId, int i)
        {
            int parameterId = (i * configuration.GeozoneCollection.Offset) + configuration.GeozoneCollection.StartId;

            var zone = new Geozone((ushort)i);

            if (configuration.GeozoneCollection.Priority != null)
            {
                // An empty ParameterType is filled in on the shared configuration object itself,
                // so the default is already present for every later zone and for anything else
                // that reads this configuration.
                if (string.IsNullOrEmpty(configuration.GeozoneCollection.Priority.ParameterType))
                {
                    configuration.GeozoneCollection.Priority.ParameterType = "Byte";
                }
                zone.Priority = UI.Core.Factory.Controls.StateSwitchControl.CreateGeoFencing(parameterId, configuration.GeozoneCollection.Priority);
            }

            if (configuration.GeozoneCollection.GenerateEvent != null)
            {
                if (string.IsNullOrEmpty(configuration.GeozoneCollection.GenerateEvent.ParameterType))
                {
                    configuration.GeozoneCollection.GenerateEvent.ParameterType = "Byte";
                }
                zone.EventType = UI.Core.Factory.Controls.StateSwitchControl.CreateGeoFencing(parameterId + 1, configuration.GeozoneCollection.GenerateEvent);
            }

            if (configuration.GeozoneCollection.EventualRecords != null)
            {
                if (string.IsNullOrEmpty(configuration.GeozoneCollection.EventualRecords.ParameterType))
                {
                    configuration.GeozoneCollection.EventualRecords.ParameterType = "Byte";
                }
                zone.EventOnly = UI.Core.Factory.Controls.StateSwitchControl.CreateGeoFencing(parameterId + 2, configuration.GeozoneCollection.EventualRecords);
            }

            // The shape type sits at +4 and the frame border at +3, so the ID order differs from
            // the order the fields are built in.
            if (configuration.GeozoneCollection.ShapeType != null)
            {
                if (string.IsNullOrEmpty(configuration.GeozoneCollection.ShapeType.ParameterType))
                {
                    configuration.GeozoneCollection.ShapeType.ParameterType = "Byte";
                }
                zone.ShapeType = UI.Core.Factory.Controls.StateSwitchControl.CreateGeoFencing(parameterId + 4, configuration.GeozoneCollection.ShapeType, 1);
            }

            if (configuration.GeozoneCollection.FrameBorder != null)
            {
                if (string.IsNullOrEmpty(configuration.GeozoneCollection.FrameBorder.ParameterType))
                {
                    configuration.GeozoneCollection.FrameBorder.ParameterType = "UInt16";
                }
                zone.FrameBorder = UI.Core.Factory.Controls.IntegerUpDownControl.Create(parameterId + 3, configuration.GeozoneCollection.FrameBorder, 1);
            }

            if (configuration.GeozoneCollection.Radius != null)
            {
                if (string.IsNullOrEmpty(configuration.GeozoneCollection.Radius.ParameterType))
                {
                    configuration.GeozoneCollection.Radius.ParameterType = "UInt16";
                }
                zone.Radius = UI.Core.Factory.Controls.IntegerUpDownControl.Create(parameterId + 5, configuration.GeozoneCollection.Radius, 5);
            }

            // Longitude maps to X and latitude to Y; the first corner sits at +6/+7 and the second
            // at +8/+9.
            if (configuration.GeozoneCollection.LongitudeX1 != null)
            {
                if (string.IsNullOrEmpty(configuration.GeozoneCollection.LongitudeX1.ParameterType))
                {
                    configuration.GeozoneCollection.LongitudeX1.ParameterType = "Double";
                }
                zone.X1 = UI.Core.Factory.Controls.DoubleUpDownControl.Create(parameterId + 6, configuration.GeozoneCollection.LongitudeX1);
            }

            if (configuration.GeozoneCollection.LatitudeY1 != null)
            {
                if (string.IsNullOrEmpty(configuration.GeozoneCollection.LatitudeY1.ParameterType))
                {
                    configuration.GeozoneCollection.LatitudeY1.ParameterType = "Double";
                }
                zone.Y1 = UI.Core.Factory.Controls.DoubleUpDownControl.Create(parameterId + 7, configuration.GeozoneCollection.LatitudeY1);
            }

            if (configuration.GeozoneCollection.LongitudeX2 != null)
            {
                if (string.IsNullOrEmpty(configuration.GeozoneCollection.LongitudeX2.ParameterType))
                {
                    configuration.GeozoneCollection.LongitudeX2.ParameterType = "Double";
                }
                zone.X2 = UI.Core.Factory.Controls.DoubleUpDownControl.Create(parameterId + 8, configuration.GeozoneCollection.LongitudeX2);
            }

            if (configuration.GeozoneCollection.LatitudeY2 != null)
            {
                if (string.IsNullOrEmpty(configuration.GeozoneCollection.LatitudeY2.ParameterType))
                {
                    configuration.GeozoneCollection.LatitudeY2.ParameterType = "Double";
                }
                zone.Y2 = UI.Core.Factory.Controls.DoubleUpDownControl.Create(parameterId + 9, configuration.GeozoneCollection.LatitudeY2);
            }

            if (configuration.GeozoneCollection.Overspeeding != null)
            {
                if (string.IsNullOrEmpty(configuration.GeozoneCollection.Overspeeding.ParameterType))
                {
                    configuration.GeozoneCollection.Overspeeding.ParameterType = "Byte";
                }
                zone.Overspeeding = UI.Core.Factory.Controls.StateSwitchControl.CreateGeoFencing(parameterId + 10, configuration.GeozoneCollection.Overspeeding);
            }

            if (configuration.GeozoneCollection.MaxSpeed != null)
            {
                if (string.IsNullOrEmpty(configuration.GeozoneCollection.MaxSpeed.ParameterType))
                {
                    configuration.GeozoneCollection.MaxSpeed.ParameterType = "Byte";
                }
                zone.MaxAllowedSpeed = UI.Core.Factory.Controls.IntegerUpDownControl.Create(parameterId + 11, configuration.GeozoneCollection.MaxSpeed, 90);
            }

            if (configuration.GeozoneCollection.DoutCtrl != null)
            {
                if (string.IsNullOrEmpty(configuration.GeozoneCollection.DoutCtrl.ParameterType))
                {
                    configuration.GeozoneCollection.DoutCtrl.ParameterType = "Byte";
                }
                zone.DoutCtrl = UI.Core.Factory.Controls.StateSwitchControl.CreateGeoFencing(parameterId + 12, configuration.GeozoneCollection.DoutCtrl);
            }

            if (configuration.GeozoneCollection.GeoDoutEvent != null)
            {
                if (string.IsNullOrEmpty(configuration.GeozoneCollection.GeoDoutEvent.ParameterType))
                {
                    configuration.GeozoneCollection.GeoDoutEvent.ParameterType = "Byte";
                }
                zone.GeoDoutEvent = UI.Core.Factory.Controls.StateSwitchControl.CreateGeoFencing(parameterId + 13, configuration.GeozoneCollection.GeoDoutEvent);
            }

            if (configuration.GeozoneCollection.DoutOnDuration != null)
            {
                if (string.IsNullOrEmpty(configuration.GeozoneCollection.DoutOnDuration.ParameterType))
                {
                    configuration.GeozoneCollection.DoutOnDuration.ParameterType = "Int32";
                }
                zone.DoutOnDuration = UI.Core.Factory.Controls.IntegerUpDownControl.Create(parameterId + 14, configuration.GeozoneCollection.DoutOnDuration, 1000);
            }

            if (configuration.GeozoneCollection.DoutOffDuration != null)
            {
                if (string.IsNullOrEmpty(configuration.GeozoneCollection.DoutOffDuration.ParameterType))
                {
                    configuration.GeozoneCollection.DoutOffDuration.ParameterType = "Int32";
                }
                zone.DoutOffDuration = UI.Core.Factory.Controls.IntegerUpDownControl.Create(parameterId + 15, configuration.GeozoneCollection.DoutOffDuration, 1000);
            }

            // Besides the type, the list source and label get defaults only when empty; the
            // control uses the SMS ID passed in from CreateControls, not the base ID.
            if (configuration.GeozoneCollection.SendSmsTo != null)
            {
                if (string.IsNullOrEmpty(configuration.GeozoneCollection.SendSmsTo.ParameterType))
                {
                    configuration.GeozoneCollection.SendSmsTo.ParameterType = "Byte";
                }
                if (string.IsNullOrEmpty(configuration.GeozoneCollection.SendSmsTo.SourceBindToList))
                {
                    configuration.GeozoneCollection.SendSmsTo.SourceBindToList = "SMS Events Numbers";
                }
                if (string.IsNullOrEmpty(configuration.GeozoneCollection.SendSmsTo.Label))
                {
                    configuration.GeozoneCollection.SendSmsTo.Label = "Send SMS to";
                }
                zone.SendSmsTo = UI.Core.Factory.Controls.ComboBoxControl.Create(sendSmsToId, configuration.GeozoneCollection.SendSmsTo);
            }

            if (configuration.GeozoneCollection.SmsText != null)
            {
                if (string.IsNullOrEmpty(configuration.GeozoneCollection.SmsText.ParameterType))
                {
                    configuration.GeozoneCollection.SmsText.ParameterType = "String";
                }
                // The last argument is built from the one-based zone number, so zone index 0 gives
                // "Geozone Zone 1".
                zone.SmsText = UI.Core.Factory.Controls.TextBoxControl.Create(smsTextId, configuration.GeozoneCollection.SmsText, string.Format("Geozone Zone {0}", (i + 1)));
            }

            if (configuration.GeozoneCollection.IoDependency != null)
            {
                // Each zone's IO dependency block takes 6 IDs, so zone 3 starts at StartId + 18.
                IoDependencyConfiguration ioDependencyConfiguration = _configuration.GeozoneCollection.IoDependency;
                zone.IoDependencyControl = UI.Core.Factory.Controls.IoDependencyControl.Create(ioDependencyConfiguration.ItemCount, ioItems, ioDependencyConfiguration.CollectionConfiguration, ioDependencyConfiguration.StartId + (i * 6));
            }

            if (configuration.GeozoneCollection.Polygon != null)
            {
                // Version 0 polygons get the zone's X1/Y1/X2/Y2 controls created above; version 1
                // gets only the polygon configuration; any other version leaves PolygonShape
                // unset.
                if (Model.PolygonVersion == 0)
                {
                    zone.PolygonShape = new PolygonShape(i, configuration.GeozoneCollection.Polygon, zone.Y1, zone.X1, zone.Y2, zone.X2);
                }
                if (Model.PolygonVersion == 1)
                {
                    zone.PolygonShape = new PolygonShape(i, configuration.GeozoneCollection.Polygon);
                }
            }

            if (configuration.GeozoneCollection.Delay != null)
            {
                // The delay uses its own StartId and Offset instead of the base ID, and its
                // ParameterType is copied as configured with no default filled in.
                DelayConfiguration delayConfiguration = configuration.GeozoneCollection.Delay;
                var uiControl = new UiControl()
                {
                    ParameterType = delayConfiguration.ParameterType,
                    Increment = delayConfiguration.Increment,
                    Default = delayConfiguration.Default,
                    Min = delayConfiguration.Min,
                    Max = delayConfiguration.Max,
                    Units = delayConfiguration.Units
                };
                zone.Delay = UI.Core.Factory.Controls.IntegerUpDownControl.Create(delayConfiguration.StartId + (i * delayConfiguration.Offset), uiControl);
            }
            return zone;
        }

        /// <summary>
        /// With no polygon entry the model's polygon version and point count are left as they are.
        /// Version 0 adds 2 to the configured count, so 8 becomes 10; version 1 uses the count as
        /// given; any other version sets only the version.
        /// </summary>
        private void SetPolygonPointsCount(GeofencingConfiguration configuration)
        {
            if (configuration.GeozoneCollection.Polygon == null)
            {
                return;
            }
            Model.PolygonVersion = configuration.GeozoneCollection.Polygon.Version;
            if (Model.PolygonVersion == 0)
            {
                Model.PolygonPointsCount = configuration.GeozoneCollection.Polygon.PointsCount + 2;
            }
            if (Model.PolygonVersion == 1)
            {
                Model.PolygonPointsCount = configuration.GeozoneCollection.Polygon.PointsCount;
            }
        }

        /// <summary>
        /// MapShapes is rebuilt in Zones order with matching Ids and selection, which keeps
        /// MapShapes[id] aligned with the zone of that Id. The map shapes themselves stay empty
        /// until OnMapLoaded. Handlers are attached only after every item exists, because the
        /// handler indexes MapShapes.
        /// </summary>
        public override void OnChangedInit()
        {
            Model.MapShapes = new ObservableCollection<MapGeometryItem>();
            foreach (Geozone zone in Model.Zones)
            {
                var shape = new MapGeometryItem()
                {
                    Id = zone.Id,
                    IsSelected = zone.IsSelected
                };
                Model.MapShapes.Add(shape);
            }

            foreach (Geozone geozone in Model.Zones)
            {
                geozone.PropertyChanged += Zone_PropertyChanged;
            }
        }

        /// <summary>
        /// Handlers are removed before MapShapes is cleared, so no zone change can reach the
        /// handler while the collection is null.
        /// </summary>
        public override void OnChangeCleanup()
        {
            foreach (Geozone geozone in Model.Zones)
            {
                geozone.PropertyChanged -= Zone_PropertyChanged;
            }
            Model.MapShapes = null;
        }


        /// <summary>
        /// First requires a zone for every item Id; all shapes are rebuilt and the map is refreshed
        /// once at the end.
        /// </summary>
        public void OnMapLoaded()
        {
            foreach (MapGeometryItem mapGeometryItem in Model.MapShapes)
            {
                mapGeometryItem.MapShape = _shapeConstructor.CreateMapGeometry(Model.Zones.First(x => x.Id == mapGeometryItem.Id));
            }
            Model.RefreshMapShapes();
        }

        /// <summary>
        /// Receives a shape the user drew for a zone. The handler is detached so the many value
        /// updates below don't each rebuild the map shape. The finally block rebuilds the shape
        /// from the zone's stored values and re-attaches the handler even if a conversion throws; a
        /// shape that is not an ellipse, rectangle or polygon leaves the zone values unchanged but
        /// is still rebuilt.
        /// </summary>
        private void OnShapeAddedCommand(MapGeometryItem mapGeometry)
        {
            Geozone geozone = Model.Zones[mapGeometry.Id];
            geozone.IsSelected = mapGeometry.IsSelected;
            geozone.PropertyChanged -= Zone_PropertyChanged;
            try
            {
                MapShape mapShape = mapGeometry.MapShape;
                if (mapShape is MapEllipse)
                {
                    HandleEllipseAdded(mapGeometry, geozone);
                }
                else if (mapShape is MapRectangle)
                {
                    HandleRectangleAdded(mapGeometry, geozone);
                }
                else if (mapShape is MapPolygon)
                {
                    HandlePolygonAdded(mapGeometry, geozone);
                }
            }
            finally
            {
                Model.MapShapes[geozone.Id].MapShape = _shapeConstructor.CreateMapGeometry(geozone);
                Model.RefreshMapShapes();
                geozone.PropertyChanged += Zone_PropertyChanged;
            }
        }

        /// <summary>
        /// Starts the URL through the shell; any exception from starting the process is swallowed,
        /// so a bad link does nothing.
        /// </summary>
        private void OnNavigateToUrl(string url)
        {
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A circle is stored as its center in X1/Y1 with X2/Y2 zeroed. The radius is Width * 1000
        /// / 2, truncated toward zero, so a width of 0.4007 gives 200.35 and then 200; in the
        /// default unchecked context a result at or above uint.MaxValue becomes uint.MaxValue
        /// through the -1 branch.
        /// </summary>
        private static void HandleEllipseAdded(MapGeometryItem mapGeometry, Geozone geozone)
        {
            var mapEllipse = mapGeometry.MapShape as MapEllipse;
            if (mapEllipse != null)
            {
                double x1 = mapEllipse.GetCenter().GetX();
                double y1 = mapEllipse.GetCenter().GetY();
                geozone.X1.UpdateValue(x1);
                geozone.Y1.UpdateValue(y1);
                geozone.X2.UpdateValue(0);
                geozone.Y2.UpdateValue(0);
                geozone.ShapeType.UpdateValue((byte)GeozoneType.Circle);
                uint radius = (uint)((mapEllipse.Width * 1000) / 2 >= uint.MaxValue ? -1 : (int)(uint)((mapEllipse.Width * 1000) / 2));
                geozone.Radius.UpdateValue(radius);
            }
        }

        /// <summary>
        /// Location is one corner, and the center minus that corner gives half the extent. For
        /// example Location (10, 50) with center (12, 51) gives half extents 2 and 1, so X1 = 10,
        /// Y1 = 52, X2 = 14, Y2 = 50; the second corner is opposite the first in both axes. The
        /// radius is zeroed.
        /// </summary>
        private static void HandleRectangleAdded(MapGeometryItem mapGeometry, Geozone geozone)
        {
            var mapRectangle = mapGeometry.MapShape as MapRectangle;
            if (mapRectangle != null)
            {
                var center = mapRectangle.GetCenter();
                var xRadius = center.GetX() - mapRectangle.Location.GetX();
                var yRadius = center.GetY() - mapRectangle.Location.GetY();

                geozone.X1.UpdateValue(mapRectangle.Location.GetX());
                geozone.Y1.UpdateValue(mapRectangle.Location.GetY() + (yRadius * 2));
                geozone.X2.UpdateValue(mapRectangle.Location.GetX() + (xRadius * 2));
                geozone.Y2.UpdateValue(mapRectangle.Location.GetY());
                geozone.ShapeType.UpdateValue((byte)GeozoneType.Rectangle);
                geozone.Radius.UpdateValue(0);
            }
        }

        /// <summary>
        /// The polygon's coordinates are reset before copying, so slots beyond the drawn points
        /// don't keep values from an earlier polygon. Points are copied by index, so the drawn
        /// polygon can't have more points than Coordinates holds.
        /// </summary>
        private static void HandlePolygonAdded(MapGeometryItem mapGeometry, Geozone geozone)
        {
            var polygon = mapGeometry.MapShape as MapPolygon;
            if (polygon != null)
            {
                geozone.PolygonShape.ResetToDefault();
                CoordPointCollection points = polygon.Points;
                for (int i = 0; i < points.Count; i++)
                {
                    geozone.PolygonShape.Coordinates[i].yCoordinate.UpdateValue(points[i].GetY());
                    geozone.PolygonShape.Coordinates[i].xCoordinate.UpdateValue(points[i].GetX());
                }
            }
            geozone.Radius.UpdateValue(0);
            geozone.ShapeType.UpdateValue((byte)GeozoneType.Polygon);
        }

        /// <summary>
        /// A null selection is ignored. Exactly one zone ends up selected; each zone's handler is
        /// detached while its flag changes so the handler doesn't rebuild its shape, the map item's
        /// flag is set directly, and the map is refreshed once.
        /// </summary>
        private void OnSelectedGeometryCommand(MapGeometryItem mapGeometry)
        {
            if (mapGeometry == null)
            {
                return;
            }
            Model.SelectedZone = Model.Zones[mapGeometry.Id];
            foreach (Geozone geozone  in  Model.Zones)
            {
                geozone.PropertyChanged -= Zone_PropertyChanged;
                geozone.IsSelected = (geozone.Id == mapGeometry.Id);
                Model.MapShapes[geozone.Id].IsSelected = geozone.IsSelected;
                geozone.PropertyChanged += Zone_PropertyChanged;
            }
            Model.RefreshMapShapes();
        }

        /// <summary>
        /// Senders that aren't a Geozone are ignored. An IsSelected change mirrors the flag and
        /// then, like any property other than ShapeType, rebuilds the zone's shape from its current
        /// values. The map is refreshed once per call.
        /// </summary>
        private void Zone_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!(sender is Geozone geozone))
            {
                return;
            }

            if (string.Equals(e.PropertyName, "IsSelected", StringComparison.Ordinal))
            {
                Model.MapShapes[geozone.Id].IsSelected = geozone.IsSelected;
            }

            // A new shape type first gets a shape of that type from the zone, its current map item
            // and the polygon version; UpdateGeozone writes that geometry back into the zone with
            // the handler detached so those writes don't re-enter here; the final map shape is
            // then built from the updated zone.
            if (string.Equals(e.PropertyName, "ShapeType", StringComparison.Ordinal))
            {
                geozone.PropertyChanged -= Zone_PropertyChanged;
                MapShape mapShape = _shapeConstructor.CreateMapGeometry(geozone, Model.MapShapes[geozone.Id], Model.PolygonVersion);
                UpdateGeozone(geozone, mapShape);
                Model.MapShapes[geozone.Id].MapShape = _shapeConstructor.CreateMapGeometry(geozone);
                geozone.PropertyChanged += Zone_PropertyChanged;
            }
            else
            {
                Model.MapShapes[geozone.Id].MapShape = _shapeConstructor.CreateMapGeometry(geozone);
            }
            Model.RefreshMapShapes();
        }

        /// <summary>
        /// Uses the same conversions as the three Handle methods, including the radius arithmetic;
        /// the polygon branch leaves Radius as it is, and a shape of any other type leaves the zone
        /// untouched.
        /// </summary>
        private void UpdateGeozone(Geozone geozone, MapShape mapShape)
        {
            if (mapShape is MapEllipse mapEllipse)
            {
                geozone.X1.UpdateValue(mapEllipse.GetCenter().GetX());
                geozone.Y1.UpdateValue(mapEllipse.GetCenter().GetY());
                geozone.X2.UpdateValue(0);
                geozone.Y2.UpdateValue(0);
                geozone.ShapeType.UpdateValue((byte)GeozoneType.Circle);
                var radius = (uint) ((mapEllipse.Width*1000)/2 >= uint.MaxValue ? -1 : (int) (uint) ((mapEllipse.Width*1000)/2));
                geozone.Radius.UpdateValue(radius);
            }
            else if (mapShape is MapRectangle mapRectangle)
            {
                var center = mapRectangle.GetCenter();
                var xRadius = center.GetX() - mapRectangle.Location.GetX();
                var yRadius = center.GetY() - mapRectangle.Location.GetY();

                geozone.X1.UpdateValue(mapRectangle.Location.GetX());
                geozone.Y1.UpdateValue(mapRectangle.Location.GetY() + (yRadius * 2));
                geozone.X2.UpdateValue(mapRectangle.Location.GetX() + (xRadius * 2));
                geozone.Y2.UpdateValue(mapRectangle.Location.GetY());
                geozone.ShapeType.UpdateValue((byte)GeozoneType.Rectangle);
                geozone.Radius.UpdateValue(0);
            }
            else if (mapShape is MapPolygon mapPolygon)
            {
                geozone.PolygonShape.ResetToDefault();
                for (int i = 0; i < mapPolygon.Points.Count; i++)
                {
                    geozone.PolygonShape.Coordinates[i].yCoordinate.UpdateValue(mapPolygon.Points[i].GetY());
                    geozone.PolygonShape.Coordinates[i].xCoordinate.UpdateValue(mapPolygon.Points[i].GetX());
                }
                geozone.ShapeType.UpdateValue((byte)GeozoneType.Polygon);
            }
        }

        /// <summary>
        /// Returns an empty list when there is no IO dependency, the dependent view name is blank,
        /// or no IO configuration name starts with it. Otherwise the first match, compared
        /// case-insensitively, is used; items with repeated IDs are dropped by IoItemComparerById.
        /// If any item has a non-zero IoId, a blank entry with IoId 0 goes first, so IDs 3, 3, 5
        /// become 0, 3, 5, while a list of only zero IDs gets no blank entry.
        /// </summary>
        private IEnumerable<IoItem> GetIoItemsFromIoConfiguration()
        {
            var result = new List<IoItem>();

            IoDependencyConfiguration ioDependencyConfiguration = _configuration.GeozoneCollection.IoDependency;
            if (string.IsNullOrWhiteSpace(ioDependencyConfiguration?.DependentIoViewName))
            {
                return result;
            }

            IoConfiguration ioConfiguration = _configurationProvider.Provide().Value.IoConfigurations.FirstOrDefault(x => x.Name.StartsWith(ioDependencyConfiguration.DependentIoViewName, StringComparison.InvariantCultureIgnoreCase));

            if (ioConfiguration == null)
            {
                return result;
            }

            result = ioConfiguration.IoItems.Distinct(new IoItemComparerById()).ToList();
            if (result.Any(item => item.IoId != 0))
            {
                result.Insert(0, new IoItem { IoId = 0, Name = string.Empty });
            }
            return result;
        }

        /// <summary>
        /// Does nothing beyond raising OnViewLoaded, and nothing at all when no handler is
        /// attached.
        /// </summary>
        public void OnGeofencingViewLoaded()
        {
            OnViewLoaded?.Invoke(this, EventArgs.Empty);
        }
    }
}

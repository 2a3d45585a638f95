/*
 * Checks the geofencing page and the I/O page generator against the base configuration that the
 * constructor selects before each test. The geofencing tests build zones from the first geofencing
 * configuration and feed them map shapes, shape-type changes, zoom and delete commands, then
 * assert the zone parameters and map items that result. ShownPage brings a page to its displayed
 * state and records it, so Dispose can take its shapes off the map. The I/O tests build track rows
 * from the "I/O" configuration, then check how state clicks reach the page and how the infinite
 * scan fills row values from a simulated device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Configuration.Generator.Shared.XmlModels;
using DevExpress.Xpf.Map;
using Jalterex.MapControl.Shapes;
using Jalterex.WPF.Base.UserControls.StateSwitch;
using NORBETRA.Configurator.Geofencing;
using NORBETRA.Configurator.IO;
using UI.Core.Communication.Events.Notification;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.EventMessenger;
using Xunit;

namespace NORBETRA.Configurator.Tests
{
    public class GeofencingIoTests : IDisposable
    {
        /// <summary>
        /// Pages made by ShownPage, kept so Dispose can run cleanup on each one whose map shapes
        /// are still present.
        /// </summary>
        private readonly List<GeofencingViewModel> _shownPages = new List<GeofencingViewModel>();

        public GeofencingIoTests()
        {
            TestDevice.SelectBaseConfiguration();
        }

        /// <summary>Zones of all pages share their parameters, so each shown page leaves the map when its test ends.</summary>
        public void Dispose()
        {
            foreach (GeofencingViewModel page in _shownPages.Where(x => x.Model.MapShapes != null))
            {
                page.OnChangeCleanup();
            }
        }

        /// <summary>
        /// Read from the provider on every access, so each use sees the configuration the
        /// constructor selected.
        /// </summary>
        private static GeofencingConfiguration GeofencingConfiguration => TestDevice.Provider.Provide().Value.GeofencingConfigurations.First();

        /// <summary>
        /// Chosen by name, because a zone's I/O dependency choices come from this page's items.
        /// </summary>
        private static IoConfiguration IoConfiguration => TestDevice.Provider.Provide().Value.IoConfigurations.First(x => x.Name == "I/O");

        /// <summary>The page as the program shows it: zones from the base spec, map items made, shapes loaded, every zone at its defaults.</summary>
        private GeofencingViewModel ShownPage()
        {
            // The order of steps matters: create the zones, reset them to defaults, build map
            // items with OnChangedInit, then load the shapes.
            var page = new GeofencingViewModel();
            Assert.True(page.CreateControls(GeofencingConfiguration).IsSuccess);
            foreach (Geozone zone in page.Model.Zones)
            {
                zone.Reset();
            }
            page.OnChangedInit();
            page.OnMapLoaded();
            _shownPages.Add(page);
            return page;
        }

        /// <summary>
        /// Turns a control's stored value to double, so byte, ushort and int parameters can all be
        /// compared in one array.
        /// </summary>
        private static double Value(UI.Core.Factory.Controls.ControlBase control) => Convert.ToDouble(control.Property.GetValue());

        [Fact]
        public void ZonesAreBuiltFromTheConfigurationAndAnEmptyOneIsRefused()
        {
            var page = new GeofencingViewModel();
            // A configuration without zones makes CreateControls fail and leaves the zone list
            // empty.
            Assert.False(page.CreateControls(new GeofencingConfiguration()).IsSuccess);
            Assert.Empty(page.Model.Zones);

            Assert.True(page.CreateControls(GeofencingConfiguration).IsSuccess);
            Assert.Equal(5, page.Model.Zones.Count);
            Geozone zone = page.Model.Zones[2];
            // HumanReadableId counts from one, so the zone at index 2 reports 3.
            Assert.Equal(3, zone.HumanReadableId);
            Assert.Equal(20100 + 32, zone.Priority.ParameterId);
            Assert.Equal(20100 + 32 + 15, zone.DoutOffDuration.ParameterId);
            Assert.Equal(7027, zone.SendSmsTo.ParameterId);
            Assert.Equal(8027, zone.SmsText.ParameterId);
            Assert.Equal(23002, zone.Delay.ParameterId);
            // Each zone has three I/O dependency items, each bound to its own parameter.
            Assert.Equal(new[] { 21012, 21013, 21014 }, zone.IoDependencyControl.Items.Select(x => x.IoProperty.ParameterId));
            // The I/O choices are a blank one and the items of the "I/O" page.
            Assert.Equal(new[] { 0, 1, 9, 66 }, zone.IoDependencyControl.Items[0].IoProperty.Collection.Take(4).Select(x => x.Value));
            // A polygon zone always has ten coordinate slots, whatever the drawn polygon's point
            // count.
            Assert.Equal(10, zone.PolygonShape.Coordinates.Count);
            Assert.Equal(22040, zone.PolygonShape.Coordinates[0].yCoordinate.ParameterId);
            // After creation the first zone is both the selected zone and flagged as selected.
            Assert.Same(page.Model.Zones[0], page.Model.SelectedZone);
            Assert.True(page.Model.Zones[0].IsSelected);
            Assert.Equal("https://wiki.norbetra.example/NORBETRA920/geofencing", page.Model.WikiUrl);
            // A link that can't be opened is ignored.
            page.NavigateToUrl.Execute(string.Empty);
        }

        [Fact]
        public void MapIsMadeOnInitAndLeftAloneAfterCleanup()
        {
            GeofencingViewModel page = ShownPage();
            // Map item ids are the zone indexes 0 to 4, and the selection on the map follows the
            // selected zone.
            Assert.Equal(Enumerable.Range(0, 5), page.Model.MapShapes.Select(x => x.Id));
            Assert.True(page.Model.MapShapes[0].IsSelected);
            var circle = Assert.IsType<MapEllipse>(page.Model.MapShapes[1].MapShape);
            // The default radius is 5 and the ellipse is 0.01 wide, so width is radius / 500; a
            // radius of 300 gives 0.6.
            Assert.Equal(0.01, circle.Width, 6);

            // A zone edit redraws its shape while the map is shown.
            page.Model.Zones[1].Radius.UpdateValue(300);
            Assert.Equal(0.6, ((MapEllipse)page.Model.MapShapes[1].MapShape).Width, 6);

            // While a command runs the map is gone and zone edits don't reach it.
            page.OnChangeCleanup();
            // After cleanup MapShapes is null, so the radius edit and selection below must not
            // throw.
            Assert.Null(page.Model.MapShapes);
            page.Model.Zones[1].Radius.UpdateValue(400);
            page.Model.Zones[1].IsSelected = true;
        }

        [Fact]
        public void DrawnShapesAreWrittenIntoTheZone()
        {
            GeofencingViewModel page = ShownPage();
            Geozone zone = page.Model.Zones[1];

            // A drawn ellipse centred at latitude 54.6, longitude 25.3 and 0.4 wide gives X1 =
            // 25.3 (longitude), Y1 = 54.6 (latitude), radius 0.4 × 500 = 200, and zeroes the
            // second corner.
            page.ShapeAddedCommand.Execute(new MapGeometryItem { Id = 1, IsSelected = true, MapShape = new MapEllipse { Center = new GeoPoint(54.6, 25.3), Width = 0.4 } });
            Assert.Equal(new[] { 25.3, 54.6, 0, 0, 200 }, new[] { Value(zone.X1), Value(zone.Y1), Value(zone.X2), Value(zone.Y2), Value(zone.Radius) });
            Assert.Equal((byte)GeozoneType.Circle, zone.ShapeType.Property.GetValue());
            Assert.True(zone.IsSelected);

            page.ShapeAddedCommand.Execute(new MapGeometryItem { Id = 1, MapShape = new MapRectangle { Location = new GeoPoint(20, 10), Width = 4, Height = 6 } });
            // A rectangle at latitude 20, longitude 10, 4 wide and 6 high gives X1 = 10, X2 = 10 +
            // 4 = 14, Y1 = 20 + 6 = 26, Y2 = 20, and a radius of 0.
            Assert.Equal(new[] { 10.0, 26, 14, 20, 0 }, new[] { Value(zone.X1), Value(zone.Y1), Value(zone.X2), Value(zone.Y2), Value(zone.Radius) });
            Assert.Equal((byte)GeozoneType.Rectangle, zone.ShapeType.Property.GetValue());
            var rectangle = Assert.IsType<MapRectangle>(page.Model.MapShapes[1].MapShape);
            // The map item is redrawn from the zone values, so it matches the drawn rectangle
            // exactly.
            Assert.Equal(new[] { 20.0, 10, 4, 6 }, new[] { rectangle.Location.GetY(), rectangle.Location.GetX(), rectangle.Width, rectangle.Height });

            var polygon = new MapPolygon();
            foreach (var point in new[] { new GeoPoint(1, 2), new GeoPoint(3, 4), new GeoPoint(5, 6), new GeoPoint(7, 8) })
            {
                polygon.Points.Add(point);
            }
            page.ShapeAddedCommand.Execute(new MapGeometryItem { Id = 1, MapShape = polygon });
            // The same polygon object is sent again with three points, to check that a shorter
            // polygon zeroes the slots left over.
            polygon.Points.RemoveAt(3);
            page.ShapeAddedCommand.Execute(new MapGeometryItem { Id = 1, MapShape = polygon });
            // The fourth point of the first polygon doesn't survive the smaller one.
            Assert.Equal(new[] { 1.0, 2, 3, 4, 5, 6, 0, 0 }, zone.PolygonShape.Coordinates.Take(4).SelectMany(c => new[] { Value(c.yCoordinate), Value(c.xCoordinate) }));
            Assert.Equal((byte)GeozoneType.Polygon, zone.ShapeType.Property.GetValue());
            // The map polygon is rebuilt from the zone and keeps only the three points just
            // written.
            Assert.Equal(3, Assert.IsType<MapPolygon>(page.Model.MapShapes[1].MapShape).Points.Count);
        }

        [Fact]
        public void SelectingAZoneAndChangingItsShapeTypeConvertsTheShape()
        {
            GeofencingViewModel page = ShownPage();
            // Selecting a map item makes the zone with the same index the selected one and clears
            // the flag on every other map item.
            page.SelectedGeometryCommand.Execute(page.Model.MapShapes[2]);
            Assert.Same(page.Model.Zones[2], page.Model.SelectedZone);
            Assert.Equal(new[] { false, false, true, false, false }, page.Model.MapShapes.Select(x => x.IsSelected));

            // A zone drawn as a 6-point polygon, then made a rectangle of its bounds.
            Geozone zone = page.Model.Zones[2];
            // Six points on the bounds of latitude 20 to 20.06 and longitude 10 to 10.04.
            var drawn = new MapPolygon();
            foreach (var point in new[] { new GeoPoint(20.06, 10), new GeoPoint(20.06, 10.02), new GeoPoint(20.06, 10.04), new GeoPoint(20, 10.04), new GeoPoint(20, 10.02), new GeoPoint(20, 10) })
            {
                drawn.Points.Add(point);
            }
            page.ShapeAddedCommand.Execute(new MapGeometryItem { Id = 2, IsSelected = true, MapShape = drawn });
            zone.ShapeType.UpdateValue((byte)GeozoneType.Rectangle);

            // The polygon takes the rectangle's corners; the drawn polygon's other points are gone.
            zone.ShapeType.UpdateValue((byte)GeozoneType.Polygon);
            // The corners run from latitude 20.06, longitude 10, clockwise to latitude 20,
            // longitude 10, and the remaining two slots of the six read are zero.
            AssertNear(new[] { 20.06, 10, 20.06, 10.04, 20, 10.04, 20, 10, 0, 0, 0, 0 }, zone.PolygonShape.Coordinates.Take(6).SelectMany(c => new[] { Value(c.yCoordinate), Value(c.xCoordinate) }));
            Assert.Equal(4, Assert.IsType<MapPolygon>(page.Model.MapShapes[2].MapShape).Points.Count);

            // The circle takes the polygon's centre and height (0.06 degrees of latitude).
            zone.ShapeType.UpdateValue((byte)GeozoneType.Circle);
            // The centre is longitude (10 + 10.04) / 2 = 10.02 and latitude (20 + 20.06) / 2 =
            // 20.03; the radius 3339 is what the code derives from the 0.06-degree height.
            AssertNear(new[] { 10.02, 20.03, 3339 }, new[] { Value(zone.X1), Value(zone.Y1), Value(zone.Radius) });
            Assert.IsType<MapEllipse>(page.Model.MapShapes[2].MapShape);
        }

        private static void AssertNear(double[] expected, IEnumerable<double> actual)
        {
            // Rounding to six decimals hides floating-point error from the midpoint and bound
            // calculations.
            Assert.Equal(expected, actual.Select(x => Math.Round(x, 6)));
        }

        [Fact]
        public void ZoomMarksTheZonesMapItem()
        {
            GeofencingViewModel page = ShownPage();
            // ZoomToItem takes the zone id as a ushort and marks only that map item for zoom.
            page.ZoomToItem.Execute((ushort)3);
            Assert.True(page.Model.MapShapes[3].Zoom);
            Assert.False(page.Model.MapShapes[2].Zoom);
        }

        [Fact]
        public void DeletingAZoneAsksFirstAndResetsItOnYes()
        {
            GeofencingViewModel page = ShownPage();
            Geozone zone = page.Model.Zones[4];
            // Values other than the defaults, so a reset on delete can be seen.
            zone.Radius.UpdateValue(900);
            zone.IoDependencyControl.Items[1].IoProperty.UpdateValue(9);
            var prompts = new List<CallbackNotificationEventArgs>();
            var subscriber = new object();
            // Captures confirmation prompts in place of the dialog, so the test can choose each
            // answer itself.
            Messenger.Instance.Subscribe<CallbackNotificationEventArgs>(subscriber, prompts.Add);
            try
            {
                // No zone has id 99, so nothing is asked and nothing is reset.
                page.DeleteZoneCommand.Execute(99);
                Assert.Empty(prompts);

                // The id comes from the view as the zone's ushort Id.
                page.DeleteZoneCommand.Execute(zone.Id);
                // Declining leaves the zone as it was, radius 900 included.
                prompts.Single().NegativeCallback();
                Assert.Equal(900, Value(zone.Radius));

                page.DeleteZoneCommand.Execute(zone.Id);
                prompts[1].PositiveCallback(null);
                // Accepting brings back the default radius of 5 and clears the I/O dependency
                // choice to 0.
                Assert.Equal(5, Value(zone.Radius));
                Assert.Equal(0, Value(zone.IoDependencyControl.Items[1].IoProperty));
            }
            finally
            {
                // Unsubscribes even when an assert fails, so later tests don't collect prompts
                // into this list.
                Messenger.Instance.UnSubscribe<CallbackNotificationEventArgs>(subscriber);
            }
        }

        [Fact]
        public void IoRowsComeFromTheConfigurationAndHandClicksToThePage()
        {
            var model = new IoModel();
            var generator = new IoGenerator(model, TestDevice.Provider);
            // A configuration without I/O items is refused.
            Assert.False(generator.CreateControls(new IoConfiguration(), (s, i, t) => { }).IsSuccess);

            var clicks = new List<(StateItemBase State, IoItem IoItem, IoTrackItem Row)>();
            Assert.True(generator.CreateControls(IoConfiguration, (s, i, t) => clicks.Add((s, i, t))).IsSuccess);
            // One track row is made for each item in the configuration.
            Assert.Equal(IoConfiguration.IoItems.Count, model.IoTrackItems.Count);
            IoTrackItem row = model.IoTrackItems.First(x => x.Name.PropertyId == "1");
            // Row "1" takes its priority from parameter 50000 and its three further controls from
            // 50001 to 50003.
            Assert.Equal(50000, row.Priority.ParameterId);
            Assert.Equal(new[] { 50001, 50002, 50003 }, row.Controls.Select(x => x.ParameterId));
            // Some rows, such as "52640", are built without a priority control.
            Assert.Null(model.IoTrackItems.First(x => x.Name.PropertyId == "52640").Priority);
            row.Priority.ResetToDefault();
            // The default priority is 1, so the second of the four states is checked.
            Assert.Equal(new[] { false, true, false, false }, row.States.Select(x => x.IsChecked));

            // A click only reaches the page; the priority changes once the page checks the state.
            StateItemBase panic = row.States[3];
            row.ItemMouseUpCommand.Execute(panic);
            Assert.Equal("Digital Input 1", clicks.Single().IoItem.Name);
            Assert.Same(row, clicks.Single().Row);
            Assert.Same(panic, clicks.Single().State);
            // Priority is still 1 until the page checks the clicked state.
            Assert.Equal((byte)1, row.Priority.Property.GetValue());
            panic.SetIsChecked();
            // Checking the fourth state writes priority 3 and unchecks the others.
            Assert.Equal((byte)3, row.Priority.Property.GetValue());
            Assert.Equal(new[] { false, false, false, true }, row.States.Select(x => x.IsChecked));

            // A value read from the device or a file shows on the states too.
            row.Priority.UpdateValue(0);
            Assert.Equal(new[] { true, false, false, false }, row.States.Select(x => x.IsChecked));
        }

        [Fact]
        public async Task InfiniteScanShowsTheDevicesIoValuesUntilCancelled()
        {
            var model = new IoModel();
            var generator = new IoGenerator(model, TestDevice.Provider);
            generator.CreateControls(IoConfiguration, (s, i, t) => { });
            var device = TestDevice.Plug();
            device.IoValues[1] = new StatusData(1);
            // Item 9 is not given a value, so its row must stay empty.
            device.IoValues[66] = new StatusData(12400);
            using (var cancellation = new CancellationTokenSource())
            {
                // Not connected yet: the scan keeps going and shows nothing.
                Task scan = generator.InfiniteScan(cancellation.Token);
                await Task.Delay(200);
                // Value stays null while the device is not connected, and the scan keeps running
                // instead of failing.
                Assert.Null(model.IoTrackItems[0].Value);

                await TestDevice.ConnectAsync();
                // Polls up to 50 × 100 ms, five seconds in all, for the first row to get a value.
                for (int i = 0; i < 50 && model.IoTrackItems[0].Value == null; i++)
                {
                    await Task.Delay(100);
                }
                Assert.Equal(1, model.IoTrackItems.First(x => x.Name.PropertyId == "1").Value);
                Assert.Equal(12400, model.IoTrackItems.First(x => x.Name.PropertyId == "66").Value);
                // An item the device does not report keeps a null value.
                Assert.Null(model.IoTrackItems.First(x => x.Name.PropertyId == "9").Value);

                cancellation.Cancel();
                // Cancelling must end the scan task; WaitAsync fails the test if it is still
                // running after five seconds.
                await scan.WaitAsync(TimeSpan.FromSeconds(5));
            }
        }
    }
}

// Stand-in for Jalterex.MapControl.Shapes: one map item, the shape it shows and whether it is selected or zoomed to.
using DevExpress.Xpf.Map;
using Jalterex.WPF.Base;

namespace Jalterex.MapControl.Shapes
{
    public class MapGeometryItem : Model
    {
        private int _id;
        private bool _isSelected;
        private bool _zoom;
        private MapShape _mapShape;

        public int Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        /// <summary>Asks the map to bring this item into view.</summary>
        public bool Zoom
        {
            get => _zoom;
            set => SetProperty(ref _zoom, value);
        }

        public MapShape MapShape
        {
            get => _mapShape;
            set => SetProperty(ref _mapShape, value);
        }
    }
}

// Stand-in for the map engine's WPF map view (ThinkGeo.Core MapViewBase, ThinkGeo.UI.Wpf MapView;
// not served here): a WPF control that holds the overlays, the current extent and scale,
// converts between screen and world coordinates, zooms, hands mouse input to the track overlay
// and has the overlays draw on a plain canvas. It renders nothing on screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ThinkGeo.Core
{
    public enum MapFocusMode
    {
        Default,
        Content
    }

    public enum MapMouseButton
    {
        Left,
        Right,
        Middle
    }

    public struct ScreenPointF
    {
        public ScreenPointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; }

        public float Y { get; }
    }

    public class CurrentExtentChangedMapViewEventArgs : EventArgs
    {
        public CurrentExtentChangedMapViewEventArgs(RectangleShape oldExtent, RectangleShape newExtent)
        {
            OldExtent = oldExtent;
            NewExtent = newExtent;
        }

        public RectangleShape OldExtent { get; }

        public RectangleShape NewExtent { get; }
    }

    public class CurrentScaleChangedMapViewEventArgs : EventArgs
    {
        public CurrentScaleChangedMapViewEventArgs(double oldScale, double newScale)
        {
            OldScale = oldScale;
            NewScale = newScale;
        }

        public double OldScale { get; }

        public double NewScale { get; }
    }

    public class MapClickMapViewEventArgs : EventArgs
    {
        public MapClickMapViewEventArgs(PointShape worldLocation, MapMouseButton mouseButton)
        {
            WorldLocation = worldLocation;
            MouseButton = mouseButton;
        }

        public PointShape WorldLocation { get; }

        public MapMouseButton MouseButton { get; }
    }

    /// <summary>
    /// The map's tool controls: the pan and zoom bar, the scale line and the logo.
    /// </summary>
    public class MapTools
    {
        public Control PanZoomBar { get; } = new Control();

        public Control ScaleLine { get; } = new Control();

        public Control Logo { get; } = new Control();
    }

    public abstract class MapViewBase : Control
    {
        private readonly Stack<RectangleShape> _previousExtents = new Stack<RectangleShape>();
        private RectangleShape _currentExtent = new RectangleShape(-180, 90, 180, -90);
        private TrackInteractiveOverlay _trackOverlay = new TrackInteractiveOverlay();
        private EditInteractiveOverlay _editOverlay = new EditInteractiveOverlay();

        public MapFocusMode MapFocusMode { get; set; }

        public GeographyUnit MapUnit { get; set; } = GeographyUnit.DecimalDegree;

        public ZoomLevelSet ZoomLevelSet { get; set; } = new ZoomLevelSet();

        public double MinimumScale { get; set; } = 0;

        public double MaximumScale { get; set; } = double.MaxValue;

        public GeoCollection<Overlay> Overlays { get; } = new GeoCollection<Overlay>();

        public AdornmentOverlay AdornmentOverlay { get; } = new AdornmentOverlay();

        public TrackInteractiveOverlay TrackOverlay
        {
            get => _trackOverlay;
            set => _trackOverlay = value ?? new TrackInteractiveOverlay();
        }

        public EditInteractiveOverlay EditOverlay
        {
            get => _editOverlay;
            set => _editOverlay = value ?? new EditInteractiveOverlay();
        }

        public MapTools MapTools { get; } = new MapTools();

        public RectangleShape CurrentExtent
        {
            get => _currentExtent;
            set
            {
                var oldExtent = _currentExtent;
                var oldScale = CurrentScale;
                _previousExtents.Push(oldExtent);
                _currentExtent = value;
                OnCurrentExtentChanged(new CurrentExtentChangedMapViewEventArgs(oldExtent, value));
                if (!oldScale.Equals(CurrentScale))
                    OnCurrentScaleChanged(new CurrentScaleChangedMapViewEventArgs(oldScale, CurrentScale));
            }
        }

        public double CurrentScale => MapUtil.GetScale(MapUnit, CurrentExtent, ScreenWidth, ScreenHeight);

        public event EventHandler<CurrentExtentChangedMapViewEventArgs> CurrentExtentChanged;

        public event EventHandler<CurrentScaleChangedMapViewEventArgs> CurrentScaleChanged;

        public event EventHandler<MapClickMapViewEventArgs> MapClick;

        private double ScreenWidth => Math.Max(ActualWidth, 1);

        private double ScreenHeight => Math.Max(ActualHeight, 1);

        /// <summary>
        /// Has every overlay draw the current extent.
        /// </summary>
        public void Refresh() => Refresh(AllOverlays());

        public void Refresh(Overlay overlay) => Refresh(new[] { overlay });

        public void Refresh(IEnumerable<Overlay> overlays)
        {
            foreach (var overlay in overlays.Where(o => o != null).ToList())
                overlay.Draw(this, OverlayRefreshType.Redraw);
        }

        /// <summary>
        /// Keeps the centre and changes the extent to the scale, within the minimum and maximum.
        /// </summary>
        public void ZoomToScale(double scale) => ZoomTo(CurrentExtent.GetCenterPoint(), scale);

        public void ZoomTo(PointShape center, double scale)
        {
            var boundedScale = Math.Min(Math.Max(scale, MinimumScale), MaximumScale);
            CurrentExtent = MapUtil.ZoomToScale(boundedScale, center, MapUnit, ScreenWidth, ScreenHeight);
            Refresh();
        }

        public void ZoomToPreviousExtent()
        {
            if (!_previousExtents.Any())
                return;
            var previous = _previousExtents.Pop();
            CurrentExtent = previous;
            _previousExtents.Pop();
            Refresh();
        }

        public PointShape ToWorldCoordinate(Point screenCoordinate) =>
            new PointShape(CurrentExtent.UpperLeftPoint.X + screenCoordinate.X * CurrentExtent.Width / ScreenWidth,
                           CurrentExtent.UpperLeftPoint.Y - screenCoordinate.Y * CurrentExtent.Height / ScreenHeight);

        public ScreenPointF ToScreenCoordinate(PointShape worldCoordinate) =>
            new ScreenPointF((float)((worldCoordinate.X - CurrentExtent.UpperLeftPoint.X) * ScreenWidth / CurrentExtent.Width),
                             (float)((CurrentExtent.UpperLeftPoint.Y - worldCoordinate.Y) * ScreenHeight / CurrentExtent.Height));

        protected virtual void OnCurrentExtentChanged(CurrentExtentChangedMapViewEventArgs e) => CurrentExtentChanged?.Invoke(this, e);

        protected virtual void OnCurrentScaleChanged(CurrentScaleChangedMapViewEventArgs e) => CurrentScaleChanged?.Invoke(this, e);

        protected virtual void OnMapClick(MapClickMapViewEventArgs e) => MapClick?.Invoke(this, e);

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            var worldLocation = ToWorldCoordinate(e.GetPosition(this));
            OnMapClick(new MapClickMapViewEventArgs(worldLocation, MapMouseButton.Left));
            if (e.ClickCount > 1)
                TrackOverlay.MouseDoubleClick();
            else
                TrackOverlay.MouseDown(worldLocation);
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonDown(e);
            OnMapClick(new MapClickMapViewEventArgs(ToWorldCoordinate(e.GetPosition(this)), MapMouseButton.Right));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            TrackOverlay.MouseMove(ToWorldCoordinate(e.GetPosition(this)));
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            TrackOverlay.MouseUp(ToWorldCoordinate(e.GetPosition(this)));
        }

        private IEnumerable<Overlay> AllOverlays() => Overlays.Concat(new Overlay[] { EditOverlay, TrackOverlay, AdornmentOverlay });
    }
}

namespace ThinkGeo.UI.Wpf
{
    public class MapView : ThinkGeo.Core.MapViewBase
    {
    }
}

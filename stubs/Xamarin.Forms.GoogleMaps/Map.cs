// Stand-in for Xamarin.Forms.GoogleMaps' Map and its event args: a headless map that keeps its pins, polygons,
// visible region and camera, and raises MapClicked, PinClicked and CameraIdled.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.GoogleMaps
{
    public enum MapType
    {
        Street,
        Satellite,
        Hybrid,
        Terrain,
        None
    }

    public sealed class MapClickedEventArgs : EventArgs
    {
        public MapClickedEventArgs(Position point)
        {
            Point = point;
        }

        public Position Point { get; }
    }

    public sealed class PinClickedEventArgs : EventArgs
    {
        public PinClickedEventArgs(Pin pin)
        {
            Pin = pin;
        }

        public Pin Pin { get; }
        /// <summary>Set true by a handler that dealt with the tap (then no info window is shown).</summary>
        public bool Handled { get; set; }
    }

    public sealed class CameraIdledEventArgs : EventArgs
    {
        public CameraIdledEventArgs(CameraPosition position)
        {
            Position = position;
        }

        public CameraPosition Position { get; }
    }

    public class Map : View
    {
        public static readonly BindableProperty MapTypeProperty =
            BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);

        public static readonly BindableProperty MyLocationEnabledProperty =
            BindableProperty.Create(nameof(MyLocationEnabled), typeof(bool), typeof(Map), false);

        /// <summary>Tile size in dp at zoom 0: the whole 360 degrees of longitude span 256 dp.</summary>
        const double WorldWidthAtZoom0 = 256.0;

        /// <summary>A new map shows a 0.1 degree region around the default centre.</summary>
        public Map() : this(new MapSpan(new Position(41.890202, 12.492049), 0.1, 0.1))
        {
        }

        public Map(MapSpan region)
        {
            SetRegion(region);
        }

        public MapType MapType
        {
            get => (MapType)GetValue(MapTypeProperty);
            set => SetValue(MapTypeProperty, value);
        }

        public bool MyLocationEnabled
        {
            get => (bool)GetValue(MyLocationEnabledProperty);
            set => SetValue(MyLocationEnabledProperty, value);
        }

        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public IList<Polygon> Polygons { get; } = new ObservableCollection<Polygon>();

        /// <summary>The region shown; set by MoveToRegion (no renderer moves it here).</summary>
        public MapSpan VisibleRegion { get; private set; }

        public CameraPosition CameraPosition { get; private set; }

        public event EventHandler<MapClickedEventArgs> MapClicked;
        public event EventHandler<PinClickedEventArgs> PinClicked;
        public event EventHandler<CameraIdledEventArgs> CameraIdled;

        /// <summary>
        /// Moves the camera to <paramref name="mapSpan"/>. Once it has moved, CameraIdled is raised on
        /// the main thread, as the map does when its camera comes to rest.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan, bool animate = true)
        {
            if (mapSpan == null)
                throw new ArgumentNullException(nameof(mapSpan));
            SetRegion(mapSpan);
            var camera = CameraPosition;
            try
            {
                Device.BeginInvokeOnMainThread(() => SendCameraIdled(camera));
            }
            catch (InvalidOperationException)
            {
                // Forms has no platform (no main thread to post to): raise it here.
                SendCameraIdled(camera);
            }
        }

        void SetRegion(MapSpan mapSpan)
        {
            OnPropertyChanging(nameof(VisibleRegion));
            VisibleRegion = mapSpan;
            CameraPosition = new CameraPosition(mapSpan.Center, ZoomFor(mapSpan));
            OnPropertyChanged(nameof(VisibleRegion));
            OnPropertyChanged(nameof(CameraPosition));
        }

        /// <summary>Google zoom level at which the span's longitude fills the map's width.</summary>
        double ZoomFor(MapSpan span)
        {
            double widthDp = Width > 0 ? Width : WorldWidthAtZoom0;
            double degrees = Math.Max(span.LongitudeDegrees, 1e-9);
            double zoom = Math.Log(360.0 * widthDp / (WorldWidthAtZoom0 * degrees), 2);
            return Math.Min(Math.Max(zoom, 2.0), 21.0);
        }

        /// <summary>A tap on the map (not on a pin or polygon) at <paramref name="point"/>.</summary>
        public void SendMapClicked(Position point)
        {
            MapClicked?.Invoke(this, new MapClickedEventArgs(point));
        }

        /// <summary>A tap on <paramref name="pin"/>; returns whether a handler marked it handled.</summary>
        public bool SendPinClicked(Pin pin)
        {
            var args = new PinClickedEventArgs(pin);
            PinClicked?.Invoke(this, args);
            return args.Handled;
        }

        /// <summary>The camera came to rest at <paramref name="cameraPosition"/>.</summary>
        public void SendCameraIdled(CameraPosition cameraPosition)
        {
            CameraIdled?.Invoke(this, new CameraIdledEventArgs(cameraPosition));
        }
    }
}

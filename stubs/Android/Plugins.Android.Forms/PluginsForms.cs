// Stand-in for the Android-only members of Acr.UserDialogs and Rg.Plugins.Popup (their init
// calls, as C# 14 static extensions on the shared stand-in types) and for the Android parts of
// Xamarin.Forms.Maps (MapRenderer) and Xamarin.Forms.GoogleMaps (PlatformConfig, factories, Init).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;

namespace Acr.UserDialogs
{
    public static class UserDialogsAndroid
    {
        /// <summary>The activity UserDialogs.Init was given (dialogs would be shown over it).</summary>
        public static Activity Activity { get; private set; }

        extension(UserDialogs)
        {
            public static void Init(Activity activity) => Activity = activity;
            public static void Init(Func<Activity> topActivityFactory) => Activity = topActivityFactory?.Invoke();
        }
    }
}

namespace Rg.Plugins.Popup
{
    public static class PopupAndroid
    {
        public static bool IsInitialized { get; private set; }

        extension(Popup)
        {
            public static void Init(Activity activity, Bundle bundle) => IsInitialized = true;
        }
    }
}

namespace Xamarin
{
    /// <summary>Xamarin.Forms.GoogleMaps' Android entry point; keeps the platform config it was given.</summary>
    public static class FormsGoogleMaps
    {
        public static bool IsInitialized { get; private set; }
        public static Xamarin.Forms.GoogleMaps.Android.PlatformConfig Config { get; private set; }

        public static void Init(Activity activity, Bundle bundle, Xamarin.Forms.GoogleMaps.Android.PlatformConfig config = null)
        {
            Config = config ?? new Xamarin.Forms.GoogleMaps.Android.PlatformConfig();
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.GoogleMaps.Android
{
    public sealed class PlatformConfig
    {
        public Factories.IBitmapDescriptorFactory BitmapDescriptorFactory { get; set; }
    }
}

namespace Xamarin.Forms.GoogleMaps.Android.Factories
{
    using NativeBitmapDescriptor = global::Android.Gms.Maps.Model.BitmapDescriptor;

    public interface IBitmapDescriptorFactory
    {
        NativeBitmapDescriptor ToNative(Xamarin.Forms.GoogleMaps.BitmapDescriptor descriptor);
    }

    /// <summary>Makes the native icon for a pin icon (no view rendering here: the default marker).</summary>
    public sealed class DefaultBitmapDescriptorFactory : IBitmapDescriptorFactory
    {
        public static DefaultBitmapDescriptorFactory Instance { get; } = new DefaultBitmapDescriptorFactory();
        DefaultBitmapDescriptorFactory() { }

        public NativeBitmapDescriptor ToNative(Xamarin.Forms.GoogleMaps.BitmapDescriptor descriptor)
        {
            if (descriptor == null) throw new ArgumentNullException(nameof(descriptor));
            return global::Android.Gms.Maps.Model.BitmapDescriptorFactory.DefaultMarker();
        }
    }
}

namespace Xamarin.Forms.Maps.Android
{
    using global::Android.Content;
    using global::Android.Gms.Maps;
    using global::Android.Gms.Maps.Model;
    using Xamarin.Forms.Platform.Android;

    /// <summary>
    /// Xamarin.Forms.Maps' Android renderer: a MapView control; once the map is ready its pins
    /// become markers (through CreateMarker) and the map moves to the element's region.
    /// </summary>
    public class MapRenderer : ViewRenderer<Map, MapView>, IOnMapReadyCallback
    {
        public MapRenderer(Context context) : base(context) { }

        public GoogleMap NativeMap { get; private set; }

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
            {
                SetNativeControl(new MapView(Context));
                Control.GetMapAsync(this);
            }
        }

        void IOnMapReadyCallback.OnMapReady(GoogleMap map) => OnMapReady(map);

        protected virtual void OnMapReady(GoogleMap map)
        {
            NativeMap = map;
            if (map == null || Element == null) return;
            foreach (var pin in Element.Pins.ToList()) map.AddMarker(CreateMarker(pin));
            var region = Element.VisibleRegion;
            if (region != null)
                map.MoveCamera(CameraUpdateFactory.NewLatLngZoom(new LatLng(region.Center.Latitude, region.Center.Longitude), 14));
        }

        protected virtual MarkerOptions CreateMarker(Pin pin)
        {
            var opts = new MarkerOptions();
            opts.SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude));
            opts.SetTitle(pin.Label);
            opts.SetSnippet(pin.Address);
            return opts;
        }
    }
}

// Stand-in for the Google Play services bindings the app calls: Tasks, the SMS retriever, status
// codes, and the Google Maps view types (a map object keeps its markers, lines and camera).
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.Gms.Tasks
{
    public interface IOnSuccessListener : Android.Runtime.IJavaObject { void OnSuccess(Java.Lang.Object result); }
    public interface IOnFailureListener : Android.Runtime.IJavaObject { void OnFailure(Java.Lang.Exception e); }

    /// <summary>A finished Play-services task.</summary>
    public class Task : Java.Lang.Object
    {
        public Task(Java.Lang.Object result = null, Java.Lang.Exception error = null) { Result = result; Exception = error; }
        public Java.Lang.Object Result { get; }
        public Java.Lang.Exception Exception { get; }
        public bool IsComplete => true;
        public bool IsSuccessful => Exception == null;
        public Task AddOnSuccessListener(IOnSuccessListener listener) { if (IsSuccessful) Android.OS.Looper.Post(() => listener.OnSuccess(Result)); return this; }
        public Task AddOnFailureListener(IOnFailureListener listener) { if (!IsSuccessful) Android.OS.Looper.Post(() => listener.OnFailure(Exception)); return this; }
    }
}

namespace Android.Gms.Common.Apis
{
    public static class CommonStatusCodes
    {
        public const int Success = 0;
        public const int Error = 13;
        public const int Timeout = 15;
    }

    /// <summary>The status Play services puts in the SMS_RETRIEVED broadcast (extra SmsRetriever.ExtraStatus).</summary>
    public class Statuses : Java.Lang.Object, Android.OS.IParcelable
    {
        public Statuses(int statusCode) { StatusCode = statusCode; }
        public int StatusCode { get; }
        public bool IsSuccess => StatusCode == CommonStatusCodes.Success;
    }
}

namespace Android.Gms.Auth.Api.Phone
{
    public static class SmsRetriever
    {
        public const string SmsRetrievedAction = "com.google.android.gms.auth.api.phone.SMS_RETRIEVED";
        public const string ExtraStatus = "com.google.android.gms.auth.api.phone.EXTRA_STATUS";
        public const string ExtraSmsMessage = "com.google.android.gms.auth.api.phone.EXTRA_SMS_MESSAGE";

        public static SmsRetrieverClient GetClient(Context context) => new SmsRetrieverClient();

        /// <summary>How many times the app started listening (each listens for one SMS, up to 5 minutes).</summary>
        public static int StartCount { get; internal set; }

        /// <summary>
        /// Play services hands an SMS meant for the app to it: the SMS_RETRIEVED broadcast with a
        /// success status and the message text, as on a device.
        /// </summary>
        public static void DeliverSms(string message)
        {
            var intent = new Intent(SmsRetrievedAction);
            intent.PutExtra(ExtraStatus, new Android.Gms.Common.Apis.Statuses(Android.Gms.Common.Apis.CommonStatusCodes.Success));
            intent.PutExtra(ExtraSmsMessage, message);
            Android.App.AndroidHost.SendBroadcast(Android.App.AndroidHost.Application, intent);
        }

        /// <summary>The five-minute wait ends with no SMS: the broadcast with a timeout status.</summary>
        public static void DeliverTimeout()
        {
            var intent = new Intent(SmsRetrievedAction);
            intent.PutExtra(ExtraStatus, new Android.Gms.Common.Apis.Statuses(Android.Gms.Common.Apis.CommonStatusCodes.Timeout));
            Android.App.AndroidHost.SendBroadcast(Android.App.AndroidHost.Application, intent);
        }
    }

    public class SmsRetrieverClient : Java.Lang.Object
    {
        public Android.Gms.Tasks.Task StartSmsRetriever() { SmsRetriever.StartCount++; return new Android.Gms.Tasks.Task(); }
    }
}

namespace Android.Gms.Maps
{
    using Android.Gms.Maps.Model;

    public interface IOnMapReadyCallback : Android.Runtime.IJavaObject { void OnMapReady(GoogleMap googleMap); }

    /// <summary>The native map view: a GoogleMap object handed to callers once "ready" (on the main thread).</summary>
    public class MapView : Android.Views.ViewGroup
    {
        public MapView(Context context) : base(context) { }
        public GoogleMap Map { get; } = new GoogleMap();
        public void GetMapAsync(IOnMapReadyCallback callback) => Android.OS.Looper.Post(() => callback.OnMapReady(Map));
        public void OnCreate(Android.OS.Bundle savedInstanceState) { }
        public void OnResume() { }
    }

    public class GoogleMap : Java.Lang.Object
    {
        public List<Marker> Markers { get; } = new List<Marker>();
        public List<Polyline> Polylines { get; } = new List<Polyline>();
        public CameraPosition CameraPosition { get; private set; }
        public event EventHandler<MarkerClickEventArgs> MarkerClick;

        public void Clear() { Markers.Clear(); Polylines.Clear(); }
        public Marker AddMarker(MarkerOptions options) { var m = new Marker(options); Markers.Add(m); return m; }
        public Polyline AddPolyline(PolylineOptions options) { var p = new Polyline(options); Polylines.Add(p); return p; }
        public void AnimateCamera(CameraUpdate update) { if (update?.Position != null) CameraPosition = update.Position; }
        public void MoveCamera(CameraUpdate update) => AnimateCamera(update);

        /// <summary>The user taps a marker.</summary>
        public bool ClickMarker(Marker marker)
        {
            var args = new MarkerClickEventArgs(true, marker);
            MarkerClick?.Invoke(this, args);
            return args.Handled;
        }

        public class MarkerClickEventArgs : EventArgs
        {
            public MarkerClickEventArgs(bool handled, Marker marker) { Handled = handled; Marker = marker; }
            public bool Handled { get; set; }
            public Marker Marker { get; }
        }
    }

    public class CameraUpdate : Java.Lang.Object
    {
        internal CameraUpdate(CameraPosition position) { Position = position; }
        public CameraPosition Position { get; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewCameraPosition(CameraPosition position) => new CameraUpdate(position);
        public static CameraUpdate NewLatLngZoom(LatLng target, float zoom) => new CameraUpdate(new CameraPosition(target, zoom, 0, 0));
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
        public override bool Equals(object obj) => obj is LatLng o && o.Latitude == Latitude && o.Longitude == Longitude;
        public override int GetHashCode() => HashCode.Combine(Latitude, Longitude);
        public override string ToString() => $"lat/lng: ({Latitude},{Longitude})";
    }

    public class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(Android.Graphics.Bitmap bitmap, int resourceId) { Bitmap = bitmap; ResourceId = resourceId; }
        public Android.Graphics.Bitmap Bitmap { get; }
        public int ResourceId { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromBitmap(Android.Graphics.Bitmap image) => new BitmapDescriptor(image, 0);
        public static BitmapDescriptor FromResource(int resourceId) => new BitmapDescriptor(null, resourceId);
        public static BitmapDescriptor DefaultMarker() => new BitmapDescriptor(null, 0);
    }

    public class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }
        public string Title { get; private set; }
        public string Snippet { get; private set; }
        public BitmapDescriptor Icon { get; private set; }
        public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
        public MarkerOptions SetTitle(string title) { Title = title; return this; }
        public MarkerOptions SetSnippet(string snippet) { Snippet = snippet; return this; }
        public MarkerOptions SetIcon(BitmapDescriptor icon) { Icon = icon; return this; }
    }

    public class Marker : Java.Lang.Object
    {
        internal Marker(MarkerOptions o) { Position = o.Position; Title = o.Title; Snippet = o.Snippet; Icon = o.Icon; }
        public LatLng Position { get; set; }
        public string Title { get; set; }
        public string Snippet { get; set; }
        public BitmapDescriptor Icon { get; }
        public void Remove() { }
    }

    public class PolylineOptions : Java.Lang.Object
    {
        public List<LatLng> Points { get; } = new List<LatLng>();
        public int Color { get; private set; }
        public bool IsGeodesic { get; private set; }
        public float Width { get; private set; } = 10f;
        public PolylineOptions InvokeColor(int color) { Color = color; return this; }
        public PolylineOptions InvokeWidth(float width) { Width = width; return this; }
        public PolylineOptions Geodesic(bool geodesic) { IsGeodesic = geodesic; return this; }
        public PolylineOptions Add(params LatLng[] points) { Points.AddRange(points); return this; }
    }

    public class Polyline : Java.Lang.Object
    {
        internal Polyline(PolylineOptions o) { Points = new List<LatLng>(o.Points); Color = o.Color; }
        public IList<LatLng> Points { get; }
        public int Color { get; }
        public void Remove() { }
    }

    public class CameraPosition : Java.Lang.Object
    {
        public CameraPosition(LatLng target, float zoom, float tilt, float bearing) { Target = target; Zoom = zoom; Tilt = tilt; Bearing = bearing; }
        public LatLng Target { get; }
        public float Zoom { get; }
        public float Tilt { get; }
        public float Bearing { get; }

        public static Builder InvokeBuilder() => new Builder();

        public sealed class Builder : Java.Lang.Object
        {
            LatLng target; float zoom, tilt, bearing;
            public Builder Target(LatLng value) { target = value; return this; }
            public Builder Zoom(float value) { zoom = value; return this; }
            public Builder Tilt(float value) { tilt = value; return this; }
            public Builder Bearing(float value) { bearing = value; return this; }
            public CameraPosition Build() => new CameraPosition(target, zoom, tilt, bearing);
        }
    }
}

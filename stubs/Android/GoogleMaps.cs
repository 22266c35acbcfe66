// Stand-in for Google Play services maps (Android.Gms.Maps, not served here): a GoogleMap that keeps
// what is drawn on it (markers, route lines, camera) for the phone to print.
using System.Collections.Generic;
using Android.Gms.Maps.Model;

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public class GoogleMap
    {
        /// <summary>
        /// Markers and Polylines are lists kept only here; the real GoogleMap exposes no such
        /// collections.
        /// </summary>
        public List<MarkerOptions> Markers { get; } = new List<MarkerOptions>();
        public List<PolylineOptions> Polylines { get; } = new List<PolylineOptions>();
        public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new LatLng(0, 0), 2, 0, 0);
        public IInfoWindowAdapter InfoWindowAdapter { get; private set; }

        /// <summary>
        /// Always returns a new empty Marker that is not linked to the options, whereas a real
        /// Marker can be moved, hidden or removed.
        /// </summary>
        public Marker AddMarker(MarkerOptions options) { Markers.Add(options); return new Marker(); }
        public void AddPolyline(PolylineOptions options) => Polylines.Add(options);
        public void SetInfoWindowAdapter(IInfoWindowAdapter adapter) => InfoWindowAdapter = adapter;
        public void MoveCamera(CameraUpdate update) => CameraPosition = update.Position;
        /// <summary>Lands at once: the phone has no frames to animate.</summary>
        public void AnimateCamera(CameraUpdate update, int durationMs, ICancelableCallback callback)
        {
            MoveCamera(update);
            callback?.OnFinish();
        }

        public interface IInfoWindowAdapter
        {
            Android.Views.View GetInfoContents(Marker marker);
            Android.Views.View GetInfoWindow(Marker marker);
        }

        public interface ICancelableCallback
        {
            void OnCancel();
            void OnFinish();
        }
    }

    public class MapView : Android.Views.View
    {
        readonly GoogleMap map = new GoogleMap();
        public MapView(Android.Content.Context context) : base(context) { }

        /// <summary>Answers on the main thread, after this call has returned.</summary>
        public void GetMapAsync(IOnMapReadyCallback callback) => Android.App.Application.Post(() => callback.OnMapReady(map));
    }

    public class CameraUpdate
    {
        internal CameraUpdate(CameraPosition position) { Position = position; }
        internal CameraPosition Position { get; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewCameraPosition(CameraPosition position) => new CameraUpdate(position);
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng
    {
        public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
        /// <summary>
        /// Prints five decimals here, whereas the real LatLng prints as "lat/lng: (lat,lng)".
        /// </summary>
        public override string ToString() => $"{Latitude:0.#####}, {Longitude:0.#####}";
    }

    public class CameraPosition
    {
        public CameraPosition(LatLng target, float zoom, float tilt, float bearing) { Target = target; Zoom = zoom; Tilt = tilt; Bearing = bearing; }
        public LatLng Target { get; }
        public float Zoom { get; }
        public float Tilt { get; }
        public float Bearing { get; }
    }

    public class MarkerOptions
    {
        public LatLng Position { get; private set; }
        public string Title { get; private set; }
        public string Snippet { get; private set; }
        public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
        public MarkerOptions SetTitle(string title) { Title = title; return this; }
        public MarkerOptions SetSnippet(string snippet) { Snippet = snippet; return this; }
    }

    public class Marker { }

    public class PolylineOptions
    {
        public List<LatLng> Points { get; } = new List<LatLng>();
        /// <summary>ARGB, as Android.Graphics.Color.ToArgb gives it.</summary>
        public int Color { get; private set; }
        public PolylineOptions Add(params LatLng[] points) { Points.AddRange(points); return this; }
        public PolylineOptions InvokeColor(int color) { Color = color; return this; }
    }
}

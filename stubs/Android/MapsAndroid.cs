// Stand-in for Xamarin.Forms.Maps.Android (not served here): the MapRenderer that puts a Forms Map
// on a GoogleMap, and FormsMaps.Init.
using System;
using System.Collections.Specialized;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Xamarin.Forms.Platform.Android;

namespace Xamarin
{
    public static class FormsMaps
    {
        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle) { }
    }
}

namespace Xamarin.Forms.Maps.Android
{
    public class MapRenderer : ViewRenderer<Map, MapView>, IOnMapReadyCallback
    {
        const string MoveMessageName = "MapMoveToRegion";

        public MapRenderer(Context context) : base(context) { }

        /// <summary>Set when GetMapAsync answers.</summary>
        public GoogleMap NativeMap { get; private set; }

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null)
            {
                ((INotifyCollectionChanged)e.OldElement.Pins).CollectionChanged -= OnPinsChanged;
                MessagingCenter.Unsubscribe<Map, MapSpan>(this, MoveMessageName);
            }
            if (e.NewElement != null)
            {
                if (Control == null) SetNativeControl(new MapView(Context));
                ((INotifyCollectionChanged)e.NewElement.Pins).CollectionChanged += OnPinsChanged;
                MessagingCenter.Subscribe<Map, MapSpan>(this, MoveMessageName, (map, span) => MoveToRegion(span), e.NewElement);
            }
        }

        void IOnMapReadyCallback.OnMapReady(GoogleMap map)
        {
            NativeMap = map;
            OnMapReady(map);
        }

        /// <summary>Shows the region that the Map last moved to; the pins present now are the subclass's.</summary>
        protected virtual void OnMapReady(GoogleMap map)
        {
            if (Element?.LastMoveToRegion != null) MoveToRegion(Element.LastMoveToRegion);
        }

        protected virtual MarkerOptions CreateMarker(Pin pin) =>
            new MarkerOptions().SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude))
                .SetTitle(pin.Label).SetSnippet(pin.Address);

        void OnPinsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (NativeMap == null) return;
            // Only Reset clears markers here, so removed pins keep their markers, whereas the real
            // renderer removes them.
            if (e.Action == NotifyCollectionChangedAction.Reset) NativeMap.Markers.Clear();
            foreach (Pin pin in e.NewItems ?? new Pin[0])
                NativeMap.AddMarker(CreateMarker(pin));
        }

        void MoveToRegion(MapSpan span)
        {
            if (NativeMap == null) return;
            // Zoom here is log2 of 10000 divided by the radius in miles, so 10 miles gives
            // log2(1000) ≈ 9.97; the real renderer instead fits the span's bounds.
            var zoom = (float)Math.Log(10000 / span.Radius.Miles, 2);
            var target = new LatLng(span.Center.Latitude, span.Center.Longitude);
            NativeMap.MoveCamera(CameraUpdateFactory.NewCameraPosition(new CameraPosition(target, zoom, 0, 0)));
            Element?.SetVisibleRegion(span);
        }
    }
}

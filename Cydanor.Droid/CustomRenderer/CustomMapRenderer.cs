/*
 * Hosts a Google map for the shared map element: it reads the route, pins and colour once when the
 * element is attached, then asks for the native map asynchronously. When the map is ready it sets
 * itself as the info window adapter, draws the route polyline and adds one marker per pin.
 * Property changes retry the route drawing, and a flag keeps the line from being added twice.
 * Compass events re-aim the camera at the last requested region, turned to the compass heading.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Cydanor.CustomRenderer;
using Cydanor.Droid.CustomRenderer;
using Plugin.Compass.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;
using View = Android.Views.View;

[assembly: ExportRenderer(typeof(CustomMap), typeof(CustomMapRenderer))]
namespace Cydanor.Droid.CustomRenderer
{
    internal class CustomMapRenderer : MapRenderer, GoogleMap.IInfoWindowAdapter
    {
        /// <summary>
        /// These are captured as references when the element is attached. Later changes reach this
        /// renderer only if the element keeps the same list instances.
        /// </summary>
        IList<Pin> pins;
        List<Position> routeCoordinates;
        Xamarin.Forms.Color colorMap;
        CustomMap formsMap;
        /// <summary>
        /// Set after the polyline is added. It is cleared only when the old element is detached, so
        /// each element gets one route line.
        /// </summary>
        bool hasPolyline = false;

        public CustomMapRenderer(Context c) : base(c)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                (e.OldElement as CustomMap).CompassChanged -= OnCompassChanged;
                hasPolyline = false;
            }

            if (e.NewElement != null)
            {
                formsMap = (CustomMap)e.NewElement;
                formsMap.CompassChanged += OnCompassChanged;
                routeCoordinates = formsMap.RouteCoordinates;
                pins = formsMap.Pins;
                colorMap = formsMap.ColorMap;

                // Pins and the route are drawn in OnMapReady, which runs after this asynchronous
                // call completes.
                Control.GetMapAsync(this);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Property changes can arrive before the map is ready, when NativeMap is still null.
            if (NativeMap != null)
            {
                DrawRoute();
            }
        }

        void DrawRoute()
        {
            // An empty route returns without setting the flag, so a later property change can
            // still draw the route once points exist.
            if (hasPolyline || routeCoordinates.Count == 0)
                return;

            var polylineOptions = new PolylineOptions();
            // An alpha of 180 out of 255 makes the line partly see-through over the map.
            polylineOptions.InvokeColor(Color.Argb(180, 226, 29, 36).ToArgb());

            foreach (var position in routeCoordinates)
            {
                polylineOptions.Add(new LatLng(position.Latitude, position.Longitude));
            }

            NativeMap.AddPolyline(polylineOptions);
            hasPolyline = true;
        }

        protected override void OnMapReady(GoogleMap map)
        {
            base.OnMapReady(map);
            // Both adapter methods return null, so the map's default info window, showing title
            // and snippet, is used.
            NativeMap.SetInfoWindowAdapter(this);
            DrawRoute();
            foreach (var pin in pins)
            {
                NativeMap.AddMarker(CreateMarker(pin));
            }
        }

        /*ROTATE THE MAP FROM THE CENTER THROUGH COMPASS*/
        public void OnCompassChanged(object sender, CompassChangedEventArgs e)
        {
            if (NativeMap == null || formsMap == null)
                return;

            var coordinate = new LatLng(formsMap.LastMoveToRegion.Center.Latitude, formsMap.LastMoveToRegion.Center.Longitude);
            // Converts the region radius to a zoom level as log2(10000 / miles). For example, 10
            // miles gives log2(1000), about 9.97.
            var zoomLevel = (float)Math.Log(10000 / formsMap.LastMoveToRegion.Radius.Miles, 2);
            // Tilt is kept from the current camera, so only the bearing follows the compass.
            var tiltAngle = NativeMap.CameraPosition.Tilt; 
            var rotationAngle = (float)e.Heading; 
            // Each heading change animates over 200 ms with no completion callback.
            NativeMap.AnimateCamera(CameraUpdateFactory.NewCameraPosition(new CameraPosition(coordinate, zoomLevel, tiltAngle, rotationAngle)), 200, null);
        }

        /*METHODS AND PROPERTIES FOR CUSTOM PIN*/
        public View GetInfoContents(Marker marker)
        {
            return null;
        }

        public View GetInfoWindow(Marker marker)
        {
            return null;
        }

        protected override MarkerOptions CreateMarker(Pin pin)
        {
            var marker = new MarkerOptions();
            // No icon is set, so the map's standard marker is used, with the pin's label and
            // address in its info window.
            marker.SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude));
            marker.SetTitle(pin.Label);
            marker.SetSnippet(pin.Address);

            return marker;
        }
    }
}

// Stand-in for Xamarin.Forms.Maps (not served here): the Forms side of the map; the Android
// MapRenderer stand-in draws it and listens for the "MapMoveToRegion" message.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public struct Position
    {
        public Position(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
        public override string ToString() => $"{Latitude}, {Longitude}";
    }

    public struct Distance
    {
        public Distance(double meters) { Meters = meters; }
        public double Meters { get; }
        public double Kilometers => Meters / 1000;
        public double Miles => Meters / 1609.344;
        public static Distance FromMiles(double miles) => new Distance(miles * 1609.344);
    }

    public class MapSpan
    {
        /// <summary>
        /// This span keeps only a centre and a radius, while the Xamarin.Forms MapSpan also works
        /// out latitude and longitude degrees from them.
        /// </summary>
        public MapSpan(Position center, Distance radius) { Center = center; Radius = radius; }
        public Position Center { get; }
        public Distance Radius { get; }
        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center, radius);
    }

    public enum PinType { Generic, Place, SavedPin, SearchResult }

    public class Pin
    {
        public PinType Type { get; set; }
        public Position Position { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }
    }

    public class Map : View
    {
        readonly ObservableCollection<Pin> pins = new ObservableCollection<Pin>();

        public bool IsShowingUser { get; set; }
        /// <summary>An ObservableCollection&lt;Pin&gt;: the renderer can follow later additions.</summary>
        public IList<Pin> Pins => pins;
        public MapSpan LastMoveToRegion { get; private set; }
        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan)
        {
            LastMoveToRegion = mapSpan;
            MessagingCenter.Send<Map, MapSpan>(this, "MapMoveToRegion", mapSpan);
        }

        /// <summary>Called by the renderer once the camera shows the span.</summary>
        public void SetVisibleRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan;
            OnPropertyChanged(nameof(VisibleRegion));
        }
    }
}

using System;
using System.Collections.Generic;
using Cydanor.Helpers;
using Plugin.Compass.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Cydanor.CustomRenderer
{
    /// <summary>
    /// A map that also draws a route and turns with the compass; CustomMapRenderer does both.
    /// </summary>
    public class CustomMap : Map
    {
        public List<Position> RouteCoordinates { get; set; } = new List<Position>();

        public Color ColorMap { get; set; } = ColorFactory.MainRed;

        public event EventHandler<CompassChangedEventArgs> CompassChanged;

        public void NotifyCompassChanged(object sender, CompassChangedEventArgs e)
        {
            CompassChanged?.Invoke(sender, e);
        }
    }
}

// Stand-in for Plugin.Compass (not served here): the phone feeds headings through
// CompassImplementation.SetHeading; they are raised only while started.
using System;

namespace Plugin.Compass.Abstractions
{
    public enum SensorSpeed { Default, UI, Normal, Game, Fastest }

    public class CompassChangedEventArgs : EventArgs
    {
        public CompassChangedEventArgs(double heading) { Heading = heading; }
        public double Heading { get; }
    }

    public interface ICompass
    {
        event EventHandler<CompassChangedEventArgs> CompassChanged;
        void Start(SensorSpeed sensorSpeed = SensorSpeed.Default);
        void Stop();
    }
}

namespace Plugin.Compass
{
    using Plugin.Compass.Abstractions;

    public static class CrossCompass
    {
        /// <summary>Settable so that a fresh phone can start from a fresh state.</summary>
        public static ICompass Current { get; set; } = new CompassImplementation();
    }

    public class CompassImplementation : ICompass
    {
        public event EventHandler<CompassChangedEventArgs> CompassChanged;
        public bool IsStarted { get; private set; }

        public void Start(SensorSpeed sensorSpeed = SensorSpeed.Default) => IsStarted = true;
        public void Stop() => IsStarted = false;

        public void SetHeading(double degrees)
        {
            if (IsStarted)
                CompassChanged?.Invoke(this, new CompassChangedEventArgs(degrees));
        }
    }
}

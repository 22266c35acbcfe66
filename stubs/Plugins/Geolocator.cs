// Stand-in for Plugin.Geolocator (not served here): the phone gives the fixes through
// GeolocatorImplementation.SetPosition.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Geolocator.Abstractions
{
    /// <summary>
    /// Position carries only latitude, longitude and a timestamp in this stub, while the plugin's
    /// Position also has altitude, accuracy, heading and speed.
    /// </summary>
    public class Position
    {
        public Position() { }
        public Position(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position) { Position = position; }
        public Position Position { get; }
    }

    public class PositionErrorEventArgs : EventArgs
    {
    }

    public interface IGeolocator
    {
        bool IsListening { get; }
        bool IsGeolocationAvailable { get; }
        bool IsGeolocationEnabled { get; }
        event EventHandler<PositionEventArgs> PositionChanged;
        event EventHandler<PositionErrorEventArgs> PositionError;
        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
        Task<bool> StartListeningAsync(TimeSpan minTime, double minDistance, bool includeHeading = false);
        Task<bool> StopListeningAsync();
    }
}

namespace Plugin.Geolocator
{
    using Plugin.Geolocator.Abstractions;

    public static class CrossGeolocator
    {
        /// <summary>Settable so that a fresh phone can start from a fresh state.</summary>
        public static IGeolocator Current { get; set; } = new GeolocatorImplementation();
    }

    public class GeolocatorImplementation : IGeolocator
    {
        readonly object gate = new object();
        readonly List<TaskCompletionSource<Position>> waiting = new List<TaskCompletionSource<Position>>();
        Position last;
        volatile bool listening;

        public bool IsListening => listening;
        /// <summary>The phone has GPS switched on.</summary>
        public bool IsGeolocationAvailable => true;
        public bool IsGeolocationEnabled => true;
        public event EventHandler<PositionEventArgs> PositionChanged;
        // No phone command reports a GPS error.
        public event EventHandler<PositionErrorEventArgs> PositionError { add { } remove { } }

        /// <summary>The last fix if there is one, else the next SetPosition; TimeoutException past the timeout.</summary>
        public async Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
        {
            TaskCompletionSource<Position> tcs;
            lock (gate)
            {
                if (last != null)
                    return last;
                tcs = new TaskCompletionSource<Position>(TaskCreationOptions.RunContinuationsAsynchronously);
                waiting.Add(tcs);
            }
            var ct = token ?? CancellationToken.None;
            var delay = Task.Delay(timeout ?? Timeout.InfiniteTimeSpan, ct);
            if (await Task.WhenAny(tcs.Task, delay).ConfigureAwait(false) == tcs.Task)
                return tcs.Task.Result;
            lock (gate)
                waiting.Remove(tcs);
            ct.ThrowIfCancellationRequested();
            throw new TimeoutException();
        }

        /// <summary>
        /// minTime, minDistance and includeHeading are ignored here, so every SetPosition made
        /// while listening raises PositionChanged; the plugin hands the first two to the platform,
        /// which holds back updates that come sooner or move less than they allow.
        /// </summary>
        public Task<bool> StartListeningAsync(TimeSpan minTime, double minDistance, bool includeHeading = false)
        {
            listening = true;
            return Task.FromResult(true);
        }

        public Task<bool> StopListeningAsync()
        {
            listening = false;
            return Task.FromResult(true);
        }

        public void SetPosition(double latitude, double longitude)
        {
            var p = new Position(latitude, longitude);
            List<TaskCompletionSource<Position>> done;
            lock (gate)
            {
                last = p;
                done = new List<TaskCompletionSource<Position>>(waiting);
                waiting.Clear();
            }
            foreach (var t in done)
                t.TrySetResult(p);
            if (listening)
                PositionChanged?.Invoke(this, new PositionEventArgs(p));
        }
    }
}

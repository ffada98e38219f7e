// Stand-in for the Windows Phone 8 platform: the location service (Windows.Devices.Geolocation).
// A GPS fix is one public member, Geolocator.ReportPosition.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Devices.Geolocation
{
    public enum PositionAccuracy { Default, High }

    public class Geocoordinate
    {
        /// <summary>
        /// Settable here so a fix can be built by hand; the platform's properties are read-only.
        /// </summary>
        public DateTimeOffset Timestamp { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Accuracy { get; set; }
        public double? Altitude { get; set; }
        public double? AltitudeAccuracy { get; set; }
        public double? Heading { get; set; }
        public double? Speed { get; set; }
    }

    public class Geoposition
    {
        public Geocoordinate Coordinate { get; set; }
    }

    public class PositionChangedEventArgs
    {
        public Geoposition Position { get; set; }
    }

    public class Geolocator
    {
        private static readonly List<Geolocator> locators = new List<Geolocator>();
        private static Geoposition lastFix;

        public Geolocator()
        {
            lock (locators)
            {
                locators.Add(this);
            }
        }

        public PositionAccuracy DesiredAccuracy { get; set; }
        public uint? DesiredAccuracyInMeters { get; set; }
        public double MovementThreshold { get; set; }
        public uint ReportInterval { get; set; }

        public event TypedEventHandler<Geolocator, PositionChangedEventArgs> PositionChanged;

        // The device's last fix when it is no older than maximumAge; else the request times out.
        public Task<Geoposition> GetGeopositionAsync(TimeSpan maximumAge, TimeSpan timeout)
        {
            Geoposition fix = lastFix;
            if (fix != null && DateTimeOffset.Now - fix.Coordinate.Timestamp <= maximumAge)
            {
                return Task.FromResult(fix);
            }
            // The timeout argument is ignored: without a fresh fix this stub fails at once, while
            // the platform tries for a new fix until the timeout passes.
            return Task.FromException<Geoposition>(new TimeoutException("This operation returned because the timeout period expired."));
        }

        // The device gets a new fix: it becomes the last one, and every locator hears of it.
        public static void ReportPosition(Geocoordinate coordinate)
        {
            lastFix = new Geoposition { Coordinate = coordinate };
            Geolocator[] all;
            lock (locators)
            {
                all = locators.ToArray();
            }
            foreach (Geolocator locator in all)
            {
                locator.PositionChanged?.Invoke(locator, new PositionChangedEventArgs { Position = lastFix });
            }
        }
    }
}

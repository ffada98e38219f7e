/*
 * Exposes device location to JavaScript through Cordova commands, turning Geolocator readings into
 * JSON object strings. getLocation builds a locator, awaits one position and sends it as a single
 * result. addWatch subscribes to a locator's PositionChanged event and keeps the callback open, so
 * each move goes to the same callback. Watches live in existingWatches under the caller's id,
 * which removeRequest uses to detach the handler and close the callback. CoordinateToDictionary
 * and Dict2String do the conversion, and timestamps become Unix milliseconds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Windows.Devices.Geolocation;
using Windows.Foundation;
using WPCordovaClassLib.Cordova;
using WPCordovaClassLib.Cordova.Commands;
using WPCordovaClassLib.Cordova.JSON;

namespace Cordova.Extension.Commands
{
    /// <summary>
    /// Implements the Geolocation plugin interface for Windows Phone 8 (Silverlight).
    /// </summary>
    class WLGeolocationPlugin : BaseCommand
    {
        public async void getLocation(string optionsString)
        {

            // Options are positional strings. A null entry falls back to the default after ??,
            // while a non-numeric or non-boolean string makes Parse throw.
            var options = JsonHelper.Deserialize<string[]>(optionsString);
            var enableHighAccuracy = bool.Parse(options[1] ?? "false");
            var timeout = double.Parse(options[2] ?? "100"); // no need to wait more than this. default 100.
            var desiredAccuracy = double.Parse(options[3] ?? "0");
            var infinity = double.Parse(options[4] ?? Double.PositiveInfinity.ToString());

            // Captured before the await so that the result dispatched after it goes to this
            // request's callback.
            var callbackId = CurrentCommandCallbackId;


            var locator = CreateGeoLocator(enableHighAccuracy, desiredAccuracy);
            try
            {
                // The timeout option is read as seconds and used as the maximum age of a cached
                // position, so 100 accepts a position up to 100 s old. The request itself may wait
                // only 1 ms.
                var geoposition = await locator.GetGeopositionAsync(
                maximumAge: TimeSpan.FromSeconds(timeout),
                timeout: TimeSpan.FromMilliseconds(1)
                );

                var location = geoposition.Coordinate;
                DispatchCoordinate(callbackId, location);
            }
            catch (Exception ex)
            {

                // Only the timeout failure, recognised by its message text, is swallowed, and then
                // nothing is dispatched. Any other exception is rethrown.
                if (ex.Message.StartsWith("This operation returned because the timeout period expired"))
                {
                    // no need to do anything. the JS expects this to fail.
                    // (failure simulates a situation where it couldnt find the location in time.
                }
                else
                    throw;
            }
        }

        static Geolocator CreateGeoLocator(bool allowHighPrecision, double desiredAccuracy)
        {
            // Use best available for precision
            var locator = new Geolocator();
            locator.DesiredAccuracy = allowHighPrecision ? PositionAccuracy.High : PositionAccuracy.Default;

            if (allowHighPrecision)
            {
                // Applied only for high precision. The cast truncates, so 12.7 becomes 12 meters.
                locator.DesiredAccuracyInMeters = (uint)desiredAccuracy;
            }
            return locator;
        }

        void DispatchCoordinate(string callbackId, Geocoordinate location, bool keepCallback = false)
        {
            var dict = CoordinateToDictionary(location);
            var res = new PluginResult(PluginResult.Status.OK, Dict2String(dict));
            // Watches pass true so the same JavaScript callback can receive every later position.
            res.KeepCallback = keepCallback;
            DispatchCommandResult(res, callbackId);
        }

        void DispatchMock(string callbackId)
        {
            var dict = GetMockDict();
            var res = new PluginResult(PluginResult.Status.OK, Dict2String(dict));
            res.KeepCallback = true;
            DispatchCommandResult(res, callbackId);
        }

        // Serializes this to an IDictionary so it can be easily converted to JSON.
        static IDictionary<String, Object> CoordinateToDictionary(Geocoordinate location)
        {
            var dict = new Dictionary<String, Object>();
            // Some Geocoordinate fields may be null or NaN. Dict2String drops those entries.
            dict["timestamp"] = Date2MillisecondsInUnix(location.Timestamp.DateTime);
            dict["velocity"] = location.Speed;
            dict["altitudeAccuracy"] = location.AltitudeAccuracy;
            dict["accuracy"] = location.Accuracy;
            dict["heading"] = location.Heading;
            dict["altitude"] = location.Altitude;
            dict["latitude"] = location.Latitude;
            dict["longitude"] = location.Longitude;
            return dict;
        }

        static IDictionary<String, Object> GetMockDict()
        {
            System.Console.WriteLine("Date: " + DateTime.Now);
            var dict = new Dictionary<String, Object>();
            dict["timestamp"] = Date2MillisecondsInUnix(DateTime.Now);
            dict["velocity"] = 100;
            dict["altitudeAccuracy"] = 150;
            dict["accuracy"] = 202.100;
            dict["heading"] = 12.2120;
            dict["altitude"] = 2323.3282;
            dict["latitude"] = 32.2929;
            dict["longitude"] = 37.389328;
            return dict;
        }

        /// <summary>
        /// Treats date as local time. Subtracting the current local-minus-UTC offset gives
        /// milliseconds since the Unix epoch in UTC. On a UTC+2 device, 1970-01-01 02:00 local
        /// gives 7,200,000 - 7,200,000 = 0.
        /// </summary>
        static long Date2MillisecondsInUnix(DateTime date)
        {
            double timesInMillisecondsDifference;
            TimeSpan diff = (DateTime.Now - DateTime.UtcNow);
            timesInMillisecondsDifference = diff.TotalMilliseconds;
            TimeSpan t = (date - new DateTime(1970, 1, 1, 0, 0, 0, 0));
            return (long)((t.TotalMilliseconds - timesInMillisecondsDifference));
        }

        static string Dict2String(IDictionary<String, Object> dict)
        {
            // Null values and NaN numbers are left out.
            var sb = new StringBuilder();
            sb.Append("{");
            foreach (var kvp in dict.Where(x => x.Value != null && (!(x.Value is double) || !double.IsNaN((double)x.Value))))
            {
                // Invariant culture keeps '.' as the decimal separator, so 32.2929 never becomes
                // 32,2929. Each pair ends with a comma.
                sb.Append(string.Format(CultureInfo.InvariantCulture, "\"{0}\": {1},", kvp.Key, kvp.Value));
            }
            // Drops the comma after the last pair.
            sb.Remove(sb.Length - 1, 1);
            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// Maps each watch id to its locator, the handler attached to that locator and the callback
        /// id that receives its positions.
        /// </summary>
        IDictionary<string, Tuple<Geolocator, TypedEventHandler<Geolocator, PositionChangedEventArgs>, string>> existingWatches = new Dictionary<string, Tuple<Geolocator, TypedEventHandler<Geolocator, PositionChangedEventArgs>, string>>();

        public void addWatch(string optionsString)
        {
            string callbackId = CurrentCommandCallbackId;
            var options = JsonHelper.Deserialize<string[]>(optionsString);
            var id = options[0];

            var frequency = double.Parse(options[1] ?? "100");// no more than this.
            var enableHighAccuracy = bool.Parse(options[2] ?? "false");

            var desiredAccuracy = double.Parse(options[3] ?? "0");
            var movementThreshold = double.Parse(options[4] ?? "0");
            var reportInterval = double.Parse(options[5] ?? "0");

            if (id == null) throw new ArgumentException("expected id, but got null");

            var locator = CreateGeoLocator(enableHighAccuracy, desiredAccuracy);
            locator.MovementThreshold = movementThreshold;
            // The cast to uint truncates, and intervals under 1000 ms are raised to 1000: 500
            // gives 1000, and 2500 stays 2500.
            locator.ReportInterval = Math.Max(1000, (uint)reportInterval);

            TypedEventHandler<Geolocator, PositionChangedEventArgs> onPositionChanged = (_, position) =>
                DispatchCoordinate(callbackId, position.Position.Coordinate, true);

            // Attaching the handler and recording it happen under one lock. removeRequest
            // therefore sees a watch either fully registered or not at all.
            lock (existingWatches)
            {
                locator.PositionChanged += onPositionChanged;
                existingWatches[id] = Tuple.Create(locator, onPositionChanged, callbackId);
            }
        }

        public void removeRequest(string optionsString)
        {
            var options = JsonHelper.Deserialize<string[]>(optionsString);
            var id = options[0];

            if (id == null) throw new ArgumentException("expected id, but got null");

            lock (existingWatches)
            {
                // The indexer throws KeyNotFoundException for an id that was never added or was
                // already removed.
                var watchTuple = existingWatches[id];
                watchTuple.Item1.PositionChanged -= watchTuple.Item2;
                existingWatches.Remove(id);
                // A final empty OK result with KeepCallback false closes the watch's callback.
                // That is the stored callback, not this command's.
                var res = new PluginResult(PluginResult.Status.OK, "");
                res.KeepCallback = false;
                DispatchCommandResult(res, watchTuple.Item3);
            }
        }
    }
}

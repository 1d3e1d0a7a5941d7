// Stand-in for Plugin.Geolocator (CrossGeolocator.Current): the phone's position comes from the
// APPCALATORI_GPS setting ("latitude,longitude", invariant culture); unset, a default position in
// Romania (Sibiu). The reading's timestamp is now.
using System;
using System.Globalization;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public DateTimeOffset Timestamp { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static GeolocatorImplementation Current { get; } = new GeolocatorImplementation();
    }

    public class GeolocatorImplementation
    {
        const string DefaultPosition = "45.7983,24.1256";

        /// <summary>
        /// Always true here, whereas the plugin reports the device's actual location settings.
        /// </summary>
        public bool IsGeolocationEnabled => true;
        public bool IsGeolocationAvailable => true;
        public double DesiredAccuracy { get; set; } = 100;

        /// <summary>
        /// Ignores the timeout and returns at once, whereas the plugin waits for a fix from the
        /// device.
        /// </summary>
        public Task<Position> GetPositionAsync(TimeSpan? timeout = null)
        {
            var setting = Environment.GetEnvironmentVariable("APPCALATORI_GPS");
            if (string.IsNullOrWhiteSpace(setting)) setting = DefaultPosition;
            var parts = setting.Split(',');
            return Task.FromResult(new Position
            {
                Timestamp = DateTimeOffset.Now,
                Latitude = double.Parse(parts[0].Trim(), CultureInfo.InvariantCulture),
                Longitude = double.Parse(parts[1].Trim(), CultureInfo.InvariantCulture),
            });
        }
    }
}

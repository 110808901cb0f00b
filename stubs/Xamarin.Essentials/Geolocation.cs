// Stand-in for Xamarin.Essentials.Geolocation: the position is the one set in the BRADAVEL_GPS
// environment variable, "latitude,longitude" in invariant number format (default "0,0").
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum GeolocationAccuracy
    {
        Default,
        Medium
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy)
        {
            DesiredAccuracy = accuracy;
        }

        public GeolocationAccuracy DesiredAccuracy { get; set; }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public static class Geolocation
    {
        public const string PositionVariable = "BRADAVEL_GPS";

        /// <summary>
        /// A setting that is not two numbers throws a FormatException, as a failed fix would throw.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            var setting = Environment.GetEnvironmentVariable(PositionVariable);
            if (string.IsNullOrWhiteSpace(setting))
            {
                setting = "0,0";
            }
            var parts = setting.Split(',');
            if (parts.Length != 2)
            {
                throw new FormatException(PositionVariable + " must be \"latitude,longitude\".");
            }
            var latitude = double.Parse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
            var longitude = double.Parse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
            return Task.FromResult(new Location(latitude, longitude));
        }
    }
}

// Stand-in for Xamarin.Essentials' device side, whose netstandard build throws off the phone:
// only the members that MainPage calls, with the package's assembly name and version.
using System;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    // The package's values: the app is compiled against them.
    public enum NetworkAccess { None = 1, Internet = 4 }

    public static class Connectivity
    {
        // Internet when an interface of this machine that is not loopback is up.
        public static NetworkAccess NetworkAccess =>
            NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up
                && n.NetworkInterfaceType != NetworkInterfaceType.Loopback) ? NetworkAccess.Internet : NetworkAccess.None;
    }

    public enum GeolocationAccuracy { Medium = 3 }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy) { }
    }

    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public static class Geolocation
    {
        // The GPS fix comes from the setting GEOLOCATION="lat,lon"; unset, location is off.
        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            var fix = Environment.GetEnvironmentVariable("GEOLOCATION")?.Split(',');
            if (fix == null)
                throw new FeatureNotEnabledException();
            return Task.FromResult(new Location { Latitude = double.Parse(fix[0], CultureInfo.InvariantCulture), Longitude = double.Parse(fix[1], CultureInfo.InvariantCulture) });
        }
    }

    public class FeatureNotSupportedException : Exception { }
    public class FeatureNotEnabledException : Exception { }
    public class PermissionException : Exception { }
}

// Stand-in for .NET Framework's System.Device.Location.GeoCoordinate (no package serves it):
// a latitude/longitude point and the great-circle distance in metres between two points.
using System;

namespace System.Device.Location
{
    public class GeoCoordinate
    {
        // Earth radius in metres that the framework type uses for its haversine distance.
        private const double EarthRadius = 6376500.0;
        private readonly double _latitude;
        private readonly double _longitude;

        public GeoCoordinate(double latitude, double longitude)
        {
            _latitude = latitude;
            _longitude = longitude;
        }

        public double GetDistanceTo(GeoCoordinate other)
        {
            double lat1 = ToRadians(_latitude), lat2 = ToRadians(other._latitude);
            double dLat = lat2 - lat1, dLon = ToRadians(other._longitude) - ToRadians(_longitude);
            double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Pow(Math.Sin(dLon / 2), 2);
            return EarthRadius * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        private static double ToRadians(double degrees) => degrees * Math.PI / 180.0;
    }
}

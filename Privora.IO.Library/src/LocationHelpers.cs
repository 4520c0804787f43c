/*
 * Computes the great-circle distance between two latitude/longitude points given in degrees, using
 * the spherical law of cosines, and returns it in miles or kilometres.
 */
using System;

namespace Privora.IO.Library
{
    public class LocationHelpers
    {
        public enum DistanceUnit { Mile, KiloMeter };

        public static double Distance(double lat1, double lon1, double lat2, double lon2, DistanceUnit unit = DistanceUnit.Mile)
        {
            if ((lat1 == lat2) && (lon1 == lon2))
            {
                return 0;
            }
            else
            {
                double theta = lon1 - lon2;
                double dist = Math.Sin(deg2rad(lat1)) * Math.Sin(deg2rad(lat2)) + Math.Cos(deg2rad(lat1)) * Math.Cos(deg2rad(lat2)) * Math.Cos(deg2rad(theta));
                // Rounding can push the cosine slightly outside [-1, 1], where Acos returns NaN,
                // so it is clamped first.
                dist = Math.Acos(Math.Max(-1.0, Math.Min(1.0, dist)));
                dist = rad2deg(dist);
                // Degrees of arc times 60 gives nautical miles, and 1.1515 converts those to
                // statute miles.
                dist = dist * 60 * 1.1515;

                if (unit == DistanceUnit.KiloMeter)
                {
                    dist = dist * 1.609344;
                }

                return (dist);
            }
        }

        public static double deg2rad(double deg)
        {
            return (deg * Math.PI / 180.0);
        }

        public static double rad2deg(double rad)
        {
            return (rad / Math.PI * 180.0);
        }
    }
}

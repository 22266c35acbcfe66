/*
 * Turns two latitude/longitude pairs given in degrees into kilometres on a sphere, using the
 * haversine formula.
 */
using System;

namespace Cydanor.Helpers
{
    public static class Haversine
    {
        const double EarthRadiusKm = 6371;

        /// <summary>
        /// Great-circle distance in kilometres between two points given in degrees.
        /// </summary>
        public static double calculate(double lat1, double lon1, double lat2, double lon2)
        {
            var dLat = ToRadians(lat2 - lat1);
            var dLon = ToRadians(lon2 - lon1);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                    Math.Cos(ToRadians(lat1)) * Math.Cos(ToRadians(lat2)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            // For 0,0 to 1,0: dLat is 0.017453, a is 7.615e-5 and asin(sqrt a) is 0.0087266, so
            // the result is 2 × 6371 × 0.0087266 ≈ 111.19 km.
            return EarthRadiusKm * 2 * Math.Asin(Math.Sqrt(a));
        }

        static double ToRadians(double degrees) => degrees * Math.PI / 180;
    }
}

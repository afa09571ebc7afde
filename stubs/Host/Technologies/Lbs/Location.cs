// Stand-in for the test platform's position types: WGS84 positions and local east/north/up offsets.
using System;
using VelreFen.Contest.CommonTypes;

namespace VelreFen.Contest.Technologies.Lbs
{
    /// <summary>A WGS84 position: latitude and longitude in degrees, altitude in meters.</summary>
    public class LocationSpherical
    {
        /// <summary>Mean earth radius used for distances on the surface.</summary>
        internal const double EarthRadiusMeters = 6371008.8;

        private static readonly Random RandomSource = new Random();

        public LocationSpherical(DoubleContest latitude, DoubleContest longitude, Length altitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
        }

        public static LocationSpherical Nullisland { get; } = new LocationSpherical(0, 0, Length.Zero);

        public DoubleContest Latitude { get; }

        public DoubleContest Longitude { get; }

        public Length Altitude { get; }

        /// <summary>A random position at most maxOffset away on the surface, with an altitude in the given range.</summary>
        public LocationSpherical GetRandomLocation(Length maxOffset, Range<Length> altitudeRange)
        {
            double distance;
            double bearing;
            double altitude;
            lock (RandomSource)
            {
                // The square root spreads the points evenly over the disc.
                distance = maxOffset.Meters * Math.Sqrt(RandomSource.NextDouble());
                bearing = 360.0 * RandomSource.NextDouble();
                altitude = altitudeRange.Minimum.Meters + (altitudeRange.Maximum.Meters - altitudeRange.Minimum.Meters) * RandomSource.NextDouble();
            }

            var moved = Offset(bearing, distance);
            return new LocationSpherical(moved.Latitude, moved.Longitude, new Length(altitude));
        }

        /// <summary>The point the given distance away along the given bearing (degrees from north), on the great circle.</summary>
        internal LocationSpherical Offset(double bearingDegrees, double distanceMeters)
        {
            double lat1 = ToRadians(Latitude);
            double lon1 = ToRadians(Longitude);
            double bearing = ToRadians(bearingDegrees);
            double angle = distanceMeters / EarthRadiusMeters;
            double lat2 = Math.Asin(Math.Sin(lat1) * Math.Cos(angle) + Math.Cos(lat1) * Math.Sin(angle) * Math.Cos(bearing));
            double lon2 = lon1 + Math.Atan2(Math.Sin(bearing) * Math.Sin(angle) * Math.Cos(lat1), Math.Cos(angle) - Math.Sin(lat1) * Math.Sin(lat2));
            double lonDegrees = (lon2 * 180.0 / Math.PI + 540.0) % 360.0 - 180.0;
            return new LocationSpherical(lat2 * 180.0 / Math.PI, lonDegrees, Altitude);
        }

        /// <summary>The great-circle (haversine) distance to another position, in meters.</summary>
        internal double DistanceTo(LocationSpherical other)
        {
            double lat1 = ToRadians(Latitude);
            double lat2 = ToRadians(other.Latitude);
            double dLat = lat2 - lat1;
            double dLon = ToRadians(other.Longitude) - ToRadians(Longitude);
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * EarthRadiusMeters * Math.Asin(Math.Min(1.0, Math.Sqrt(a)));
        }

        internal static double ToRadians(double degrees) => degrees * Math.PI / 180.0;

        public override string ToString() => $"{Latitude.Value:0.000000}°, {Longitude.Value:0.000000}°, {Altitude}";
    }

    /// <summary>An offset east, north and up from a reference position.</summary>
    public class LocationEnu
    {
        public LocationEnu(Length east, Length north, Length up)
        {
            East = east;
            North = north;
            Up = up;
        }

        public Length East { get; }

        public Length North { get; }

        public Length Up { get; }

        /// <summary>The offset of a position from a reference position, in the local plane of the reference.</summary>
        public static LocationEnu FromSphericalWgs84WithReference(LocationSpherical location, LocationSpherical reference)
        {
            double north = LocationSpherical.ToRadians(location.Latitude - reference.Latitude) * LocationSpherical.EarthRadiusMeters;
            double east = LocationSpherical.ToRadians(location.Longitude - reference.Longitude) * LocationSpherical.EarthRadiusMeters
                * Math.Cos(LocationSpherical.ToRadians(reference.Latitude));
            return new LocationEnu(east, north, location.Altitude.Meters - reference.Altitude.Meters);
        }

        public override string ToString() => $"E {East}, N {North}, U {Up}";
    }
}

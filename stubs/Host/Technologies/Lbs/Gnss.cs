// Stand-in for the test platform's GNSS model: constellations, satellites, scenarios and GNSS time.
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CommonTypes;

namespace VelreFen.Contest.Technologies.Lbs
{
    /// <summary>A satellite navigation system; the instances are fixed and compared by reference.</summary>
    public sealed class GnssStandard
    {
        private GnssStandard(string value)
        {
            Value = value;
        }

        public static GnssStandard Gps { get; } = new GnssStandard("Gps");

        public static GnssStandard Galileo { get; } = new GnssStandard("Galileo");

        public static GnssStandard Glonass { get; } = new GnssStandard("Glonass");

        public static GnssStandard Beidou { get; } = new GnssStandard("Beidou");

        public string Value { get; }

        public override string ToString() => Value;
    }

    /// <summary>Identifies one satellite: its system and number (a GLONASS frequency channel or signal id as third value).</summary>
    public class SpaceVehicleId : IEquatable<SpaceVehicleId>
    {
        public SpaceVehicleId()
        {
            GnssSignalId = -1;
        }

        public SpaceVehicleId(GnssStandard gnssStandard, int sv, int prn = -1)
        {
            Gnss = gnssStandard;
            Id = sv;
            GnssSignalId = prn;
        }

        public GnssStandard Gnss { get; set; }

        public int Id { get; set; }

        public int GnssSignalId { get; set; }

        public bool Equals(SpaceVehicleId other) => !(other is null) && Gnss == other.Gnss && Id == other.Id;

        public override bool Equals(object obj) => Equals(obj as SpaceVehicleId);

        public override int GetHashCode() => (Gnss?.Value ?? string.Empty).GetHashCode() ^ Id;

        public override string ToString() => $"{Gnss}{Id}";
    }

    /// <summary>One satellite of a scenario as the signal generator simulates it.</summary>
    public class GnssSatellite
    {
        public GnssSatellite(SpaceVehicleId spaceVehicleId, PowerLog power)
        {
            SpaceVehicleId = spaceVehicleId;
            Power = power;
            MultipathPower = power;
            MultipathDopplerShift = Frequency.FromHertz(0);
        }

        public SpaceVehicleId SpaceVehicleId { get; }

        public GnssStandard Standard => SpaceVehicleId.Gnss;

        public bool IsSimulated { get; set; }

        public PowerLog Power { get; set; }

        public bool MultipathEnabled { get; set; }

        public PowerLog MultipathPower { get; set; }

        public double MultipathTimeShift { get; set; }

        public Frequency MultipathDopplerShift { get; set; }

        public double MultipathPhaseShift { get; set; }
    }

    /// <summary>The satellites of a scenario. A satellite that is set or looked up and not yet there is added.</summary>
    public class SatelliteCollection
    {
        private readonly List<GnssSatellite> satellites = new List<GnssSatellite>();

        public GnssSatellite this[SpaceVehicleId satId] => Find(satId);

        public IEnumerable<GnssSatellite> SimulatedSatellites => satellites.Where(x => x.IsSimulated);

        public void DeactivateAllSatellites()
        {
            satellites.ForEach(x => x.IsSimulated = false);
        }

        public void SetSatellitePower(SpaceVehicleId satId, PowerLog power)
        {
            Find(satId).Power = power;
        }

        private GnssSatellite Find(SpaceVehicleId satId)
        {
            var satellite = satellites.FirstOrDefault(x => x.SpaceVehicleId.Equals(satId));
            if (satellite == null)
            {
                satellite = new GnssSatellite(satId, new PowerLog(-130));
                satellites.Add(satellite);
            }

            return satellite;
        }
    }

    /// <summary>GPS time: week number and seconds of the week.</summary>
    public class GnssTime
    {
        public const int DaySeconds = 86400;

        private GnssTime(int gpsWeek, double gpsTimeOfWeek)
        {
            GpsWeek = gpsWeek;
            GpsTimeOfWeek = gpsTimeOfWeek;
        }

        public static GnssTime FromGpsWeekAndTimeOfWeek(int gpsWeek, double gpsTimeOfWeek) => new GnssTime(gpsWeek, gpsTimeOfWeek);

        public int GpsWeek { get; }

        public double GpsTimeOfWeek { get; }

        public static GnssTime operator +(GnssTime time, Time offset)
        {
            double seconds = time.GpsTimeOfWeek + offset.Seconds;
            int weeks = (int)Math.Floor(seconds / (7.0 * DaySeconds));
            return new GnssTime(time.GpsWeek + weeks, seconds - weeks * 7.0 * DaySeconds);
        }

        public override string ToString() => $"GPS week {GpsWeek}, {GpsTimeOfWeek} s";
    }

    /// <summary>A GNSS test scenario: the sky the signal generator simulates and where the UE is.</summary>
    public interface IGnssTestScenario
    {
        string Name { get; set; }

        string Description { get; }

        SatelliteCollection SatellitesCollection { get; }

        GnssTime NominalStartTime { get; }

        LocationSpherical DefaultReferencePosition { get; }

        TimeSpan ViableRunningTimeToMaintainHdop { get; }
    }
}

// Stand-in for the test platform's GPS satellite numbers; the value of each is its PRN (GPS space vehicle id).
namespace VelreFen.Contest.Technologies.Lbs
{
    public enum GpsSatellite
    {
        Gps1 = 1,
        Gps7 = 7,
        Gps8 = 8,
        Gps17 = 17,
        Gps19 = 19,
        Gps23 = 23,
        Gps27 = 27,
        Gps28 = 28,
    }
}

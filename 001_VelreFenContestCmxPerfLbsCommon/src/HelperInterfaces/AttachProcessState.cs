/*
 * Names the stages from cells not yet created, through started cells, to the Dut attached over
 * LTE, NR, IMS or emergency.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces
{
    public enum AttachProcessState
    {
        CellsNotCreated,
        CellsCreated,
        CellsStarted,
        DutAttaching,
        DutAttachedLte,
        DutAttachedNr,
        DutAttachedIms,
        DutAttachedEmergency
    }
}

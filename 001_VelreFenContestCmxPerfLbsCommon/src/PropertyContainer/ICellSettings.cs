using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Nr;
using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte.Config.Tdd.Types;

namespace VelreFen.Contest.CmxPerf.Lbs.PropertyContainer
{
    /// <summary>
    /// Settings every test cell has, whatever its radio access technology.
    /// </summary>
    public interface ICellSettingsCommon
    {
        uint PhysicalCellId { get; }
        AntennaSystem DownlinkAntennaSystem { get; }
        AntennaSystem UplinkAntennaSystem { get; }
    }

    /// <summary>
    /// Power and noise of a cell in a time step.
    /// </summary>
    public interface ITimeStepCellSettings
    {
        bool CellIsPowered { get; }
        PowerLog DownlinkPower { get; }
        PowerLog UplinkPower { get; }
        bool NoiseEnabled { get; }
        PowerLog NoisePower { get; }
    }

    /// <summary>
    /// Settings of an LTE cell.
    /// </summary>
    public interface ICellSettingsLte : ICellSettingsCommon, ITimeStepCellSettings
    {
        TddConfigSignaling LteCellTddConfiguration { get; }
        int LteCellBeamformingNumOfAntPorts { get; }
        int LteDlIqDataStreams { get; }
    }

    /// <summary>
    /// Settings of an NR cell.
    /// </summary>
    public interface ICellSettingsNr : ICellSettingsCommon, ITimeStepCellSettings
    {
        bool EnableFr2 { get; }
        NrBand Fr2Band { get; }
        uint AbsoluteFrequencyPointA { get; }
        uint AbsoluteFrequencySSB { get; }
        int MaxNrPrb { get; }
        uint LocationAndBandwidth { get; }
    }
}

using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.LTE;
using VelreFen.Contest.Technologies.Nr;
using Rs.Mrt.Testenvironment.Signaling.Sri.Rat.Lte.Config.Tdd.Types;

namespace VelreFen.Contest.CmxPerf.Lbs.PropertyContainer
{
    /// <summary>
    /// The settings every test cell has.
    /// </summary>
    public abstract class CommonCellSettings : ICellSettingsCommon
    {
        public uint PhysicalCellId { get; set; }
        public AntennaSystem DownlinkAntennaSystem { get; set; }
        public AntennaSystem UplinkAntennaSystem { get; set; }
    }

    /// <summary>
    /// A cell with the power and noise it has in a time step. A cell is powered unless switched
    /// off; a cell without a downlink power keeps the instrument's default.
    /// </summary>
    public abstract class TimeStepCellSettings : CommonCellSettings, ITimeStepCellSettings
    {
        public bool CellIsPowered { get; set; } = true;
        public PowerLog DownlinkPower { get; set; }
        public PowerLog UplinkPower { get; set; } = new PowerLog(-20);
        public bool NoiseEnabled { get; set; }
        public PowerLog NoisePower { get; set; }
        public PowerLog PhysicalBroadcastChannelPower { get; set; }
        public PowerLog PhysicalDownlinkSharedChannelPower { get; set; }
        public PowerLog PrimarySynchronizationSignalPower { get; set; }
        public PowerLog SecondarySynchronizationSignalPower { get; set; }
        public PowerLog ReferenceSignalPower { get; set; }
    }

    /// <summary>
    /// Settings of an LTE test cell.
    /// </summary>
    public class LteCellSettings : TimeStepCellSettings, ICellSettingsLte
    {
        /// <summary>
        /// Number of beamforming antenna ports; 0 is no beamforming.
        /// </summary>
        public int LteCellBeamformingNumOfAntPorts { get; set; }

        /// <summary>
        /// Number of downlink IQ data streams; 0 leaves the instrument's default.
        /// </summary>
        public int LteDlIqDataStreams { get; set; }

        public TddUlDlPattern UlDlPattern { get; set; }
        public TddSsfPattern SsfPattern { get; set; }

        /// <summary>
        /// The TDD configuration of the cell as the instrument takes it, from the patterns above.
        /// </summary>
        public TddConfigSignaling LteCellTddConfiguration => new TddConfigSignaling
        {
            // PatternA is subframe assignment 0, PatternB 1, and so on.
            SubframeAssignment = (SubframeAssignment)(UlDlPattern.ToString()["Pattern".Length] - 'A'),
            // PatternSSF7 is special subframe pattern 7.
            SpecialSubframePattern = (SpecialSubframePattern)int.Parse(SsfPattern.ToString().Substring("PatternSSF".Length)),
        };

        public SmbElementEnum<EnbEnDcConfiguration> EnDcConfiguration { get; set; }
    }

    /// <summary>
    /// Settings of an NR test cell.
    /// </summary>
    public class NrCellSettings : TimeStepCellSettings, ICellSettingsNr
    {
        public bool EnableFr2 { get; set; }
        public NrBand Fr2Band { get; set; }
        public uint AbsoluteFrequencyPointA { get; set; }
        public uint AbsoluteFrequencySSB { get; set; }
        public int MaxNrPrb { get; set; }
        public uint LocationAndBandwidth { get; set; }
        public NrCellHwType HwTypePCell { get; set; }
        public NrCellHwType HwTypeSCell { get; set; }
        public int CfixStep { get; set; }
        public SmbElementEnum<GnbEnDcConfiguration> EnDcConfiguration { get; set; }
    }
}

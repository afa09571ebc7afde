// Stand-in for the test platform's LBS settings container, which the signal generator, LBS server and measurement take.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using VelreFen.Contest.CommonTypes;

namespace VelreFen.Contest.Technologies.Lbs
{
    public interface ILbsSettings : ICloneable
    {
        void ClearCellContainers();
    }

    public class LbsSettingsContainer : ILbsSettings
    {
        private ReferenceCellSettings referenceCellSettings = new ReferenceCellSettings();

        public LocationSpherical ReferenceLocation { get; set; }

        public LocationEnu UeRelativeLocation { get; set; }

        public SignalingTransportMethod? SignalingTransport { get; set; }

        public SignalingProtocolType SignalingProtocol { get; set; }

        public PositionAngleFormat AngleFormat { get; set; }

        public NetworkDeploymentOptions NetworkDeploymentOption { get; set; }

        public GnssSettings GnssSettings { get; private set; } = new GnssSettings();

        public MeasurementSettings MeasurementSettings { get; private set; } = new MeasurementSettings();

        public SuplSettings SuplSettings { get; private set; } = new SuplSettings();

        public LppeSettings LppeSettings { get; private set; } = new LppeSettings();

        public OtdoaSettings OtdoaSettings { get; private set; } = new OtdoaSettings();

        /// <summary>The serving cell the positioning refers to.</summary>
        public ReferenceCellSettings GetReferenceCellSettings() => referenceCellSettings;

        /// <summary>Drops the cell data the container holds (the reference cell).</summary>
        public void ClearCellContainers()
        {
            referenceCellSettings = new ReferenceCellSettings();
        }

        /// <summary>A copy whose sub-settings can be changed without touching this container.</summary>
        public object Clone()
        {
            var copy = (LbsSettingsContainer)MemberwiseClone();
            copy.GnssSettings = GnssSettings.Copy();
            copy.MeasurementSettings = (MeasurementSettings)MeasurementSettings.Copy();
            copy.SuplSettings = (SuplSettings)SuplSettings.Copy();
            copy.LppeSettings = (LppeSettings)LppeSettings.Copy();
            copy.OtdoaSettings = (OtdoaSettings)OtdoaSettings.Copy();
            copy.referenceCellSettings = (ReferenceCellSettings)referenceCellSettings.Copy();
            return copy;
        }
    }

    /// <summary>Base of the sub-settings: they copy member by member.</summary>
    public abstract class LbsSubSettings
    {
        internal object Copy() => MemberwiseClone();
    }

    public class ReferenceCellSettings : LbsSubSettings
    {
        public ChannelNumber ChannelNumber { get; set; }
    }

    /// <summary>The GNSS scenarios of a test and how the UE position may vary.</summary>
    public class GnssSettings
    {
        private List<IGnssTestScenario> scenarios = new List<IGnssTestScenario>();
        private List<string> multiFrequencyLinksList = new List<string>();
        private Dictionary<GnssStandard, List<string>> multiFrequencyLinkDict = new Dictionary<GnssStandard, List<string>>();

        public bool TestEnable { get; set; }

        public GnssTestType TestType { get; set; }

        public Gnss3GppTestCase TestCase3Gpp { get; set; }

        /// <summary>The active scenario, counted from 1.</summary>
        public int ActiveScenario { get; set; } = 1;

        public Length MinOverSeaLevel { get; set; } = Length.Zero;

        public Length MaxOverSeaLevel { get; set; } = Length.Zero;

        public Length MaxRandomLocationOffsetToRefPosition { get; set; } = Length.Zero;

        public bool IsMultiFrequency { get; set; }

        public List<string> MultiFrequencyLinksList => multiFrequencyLinksList;

        public Dictionary<GnssStandard, List<string>> MultiFrequencyLinkDict => multiFrequencyLinkDict;

        public double MultiFrequencyPowerOffset { get; set; }

        public GnssTestScenarioCollection TestScenarios => new GnssTestScenarioCollection(scenarios);

        public void InsertTestScenario(int index, IGnssTestScenario testScenario)
        {
            scenarios.Insert(index, testScenario);
        }

        public void InsertTestScenario(uint index, IGnssTestScenario testScenario) => InsertTestScenario((int)index, testScenario);

        public IGnssTestScenario GetTestScenario(int index) => scenarios[index];

        public IGnssTestScenario GetActiveScenario() => scenarios[ActiveScenario - 1];

        internal GnssSettings Copy()
        {
            var copy = (GnssSettings)MemberwiseClone();
            copy.scenarios = new List<IGnssTestScenario>(scenarios);
            copy.multiFrequencyLinksList = new List<string>(multiFrequencyLinksList);
            copy.multiFrequencyLinkDict = multiFrequencyLinkDict.ToDictionary(x => x.Key, x => new List<string>(x.Value));
            return copy;
        }
    }

    /// <summary>The scenarios of a GNSS settings object, in order.</summary>
    public class GnssTestScenarioCollection : IEnumerable<IGnssTestScenario>
    {
        private readonly IReadOnlyList<IGnssTestScenario> scenarios;

        internal GnssTestScenarioCollection(IReadOnlyList<IGnssTestScenario> scenarios)
        {
            this.scenarios = scenarios;
        }

        public IReadOnlyCollection<IGnssTestScenario> AsCollection() => scenarios;

        public IEnumerator<IGnssTestScenario> GetEnumerator() => scenarios.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>How the positioning is measured: time, assistance, reporting and QoS.</summary>
    public class MeasurementSettings : LbsSubSettings
    {
        public GnssPositioningMethod? PositioningMethod { get; set; }

        public GnssTime ScenarioDateTime { get; set; }

        public TimeSpan? TimeOfDay { get; set; }

        /// <summary>Start of the scenario in instrument system time; a negative value selects the IP trigger.</summary>
        public double CmwSystemTimeOfScenarioStart { get; set; }

        public TimeSpan? MaximumOffset4ToD { get; set; }

        public TimeSpan? TimeJump4ToD { get; set; }

        public int HorizontalAccuracyLppQoSie { get; set; }

        public TimeSpan? ResponseTimeLppQoSIe { get; set; }

        public GnssTimeAssistanceType TimeAssistanceType { get; set; }

        public EtcResetSendingFrequencyType SendEtcResetFrequency { get; set; }

        public LbsReportingConfiguration ReportingConfiguration { get; set; } = LbsReportingConfiguration.SingleShot;

        public bool UseSigmaEvaluation { get; set; }

        public TimeSpan MovingScnMeasurementDuration { get; set; }

        public TimeSpan TimeOutFixResponse { get; set; }
    }

    public class SuplSettings : LbsSubSettings
    {
        public bool SuplEnabled { get; set; }

        public bool SslEnable { get; set; }

        public string SlpUrl { get; set; }

        public string EmergencySlpUrl { get; set; }

        public ushort SlpPort { get; set; }

        public IpVersion IpVersion { get; set; }

        public IPAddress SlpIpAddress { get; set; }

        public IPAddress UeIpAddress { get; set; }

        public bool? EmergencyCallActivate { get; set; }

        public FirstLbsMessageInitiator? FirstMessageInitiator { get; set; }

        public SuplPositioningMethod? PositioningMethod { get; set; }

        public SuplInitTransportMethodsToUse InitialTransportMethod { get; set; }

        public bool? IsWarmSequenceSufficient { get; set; }

        public SuplUserNotificationType? UserNotificationType { get; set; }
    }

    public class LppeSettings : LbsSubSettings
    {
        public bool TestEnable { get; set; }

        public bool BarometricVerifyExpectedValue { get; set; }

        public RatIndependentPositioningTransportMode TransportMode { get; set; }
    }

    public class OtdoaSettings : LbsSubSettings
    {
        public bool TestEnable { get; set; }
    }
}

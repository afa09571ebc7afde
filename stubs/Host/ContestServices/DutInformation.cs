// Stand-in for the test platform's DUT information service: the settings of the device under test.
using System;
using System.Collections.Generic;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;

namespace VelreFen.Contest.CmxPerf.Interfaces.ContestServices
{
    public interface IDutInformationService
    {
        DutLbsParameters Lbs { get; }

        DutParameters Parameters { get; }

        DutRrmParameters Rrm { get; }

        SimCard GetActiveSimCard();

        /// <summary>A DUT property stored under the given key.</summary>
        T Get<T>(Guid key);
    }

    public enum PdnType
    {
        Internet,
        Ims,
        Emergency
    }

    public class DutLbsParameters
    {
        public uint MaximumRetryAttemptsNr { get; set; }

        public GnssStandard PreferredGnssStandardNr { get; set; }

        public SuplInitTransportMethodsToUse SuplInitTransportMethodNr { get; set; }
    }

    public class DutParameters
    {
        public DutCommonParameters CommonParameters { get; set; }
    }

    public class DutCommonParameters
    {
        public bool SuplSslSupported { get; set; }

        public string HomeSlpFqdn { get; set; }

        public string EmergencySlpFqdn { get; set; }

        public int SlpPort { get; set; }

        public PdnConfigurations PdnConfigurationsExtended { get; set; }

        public Time IdleTimeBeforeGnssReset { get; set; }

        public Time IdleTimeAfterGnssReset { get; set; }

        public ImsSignallingType SignallingType { get; set; }

        public AkaVersion AkaVersionValue { get; set; }

        public IpSecEncryptionAlgorithm IpsecEncryptionAlgorithm { get; set; }

        public IpSecIntegrityAlgorithm IpsecIntegrityAlgorithm { get; set; }
    }

    public class PdnConfigurations
    {
        public ICollection<PdnType> PdnTypes { get; set; }
    }

    /// <summary>Radio resource management and logging settings of the DUT.</summary>
    public class DutRrmParameters
    {
        public bool IngoreUeCapability { get; set; }

        public bool LoggingIncludeL1Messages { get; set; }

        public int SignallingLoggingLevel { get; set; }
    }

    public class SimCard
    {
        public SimCardValue Mcc { get; set; }

        public SimCardValue Mnc { get; set; }

        public SimCardValue Msin { get; set; }

        public SimCardValue K { get; set; }
    }

    public class SimCardValue
    {
        public SimCardValue(string current)
        {
            Current = current;
        }

        public string Current { get; }

        public override string ToString() => Current;
    }
}

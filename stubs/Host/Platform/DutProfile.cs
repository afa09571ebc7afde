// Stand-in for the test platform's DUT settings: a plain profile of the device under test that the caller sets. The
// defaults describe a phone that supports what the test cases need.
using System;
using System.Collections.Generic;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CommonTypes;
using VelreFen.Contest.CommonTypes.Enumerations;
using VelreFen.Contest.Technologies.Lbs;

namespace VelreFen.Contest.Platform
{
    public class DutProfile
    {
        /// <summary>Key under which the DUT settings hold the SUPL capabilities.</summary>
        public static readonly Guid SuplCapabilitiesKey = new Guid("F25AF60F-D355-4BF6-9CBE-CDB7AA019F17");

        public CountableSet<SuplDutCapabilities> SuplCapabilities { get; set; } = new CountableSet<SuplDutCapabilities>(new[]
        {
            SuplDutCapabilities.PushSms, SuplDutCapabilities.PushWap, SuplDutCapabilities.Udp, SuplDutCapabilities.Tcp,
            SuplDutCapabilities.UserPlane, SuplDutCapabilities.ControlPlane,
            SuplDutCapabilities.CheckWapPush, SuplDutCapabilities.CheckSMS, SuplDutCapabilities.CheckUDP
        });

        public string HomeSlpFqdn { get; set; } = "h-slp.mnc001.mcc001.pub.3gppnetwork.org";

        public string EmergencySlpFqdn { get; set; } = "e-slp.mnc001.mcc001.pub.3gppnetwork.org";

        public int SlpPort { get; set; } = 7275;

        public bool SuplSslSupported { get; set; } = true;

        /// <summary>How often a failed GNSS run is retried.</summary>
        public uint MaximumRetryAttemptsNr { get; set; } = 2;

        public GnssStandard PreferredGnssStandardNr { get; set; } = GnssStandard.Gps;

        public SuplInitTransportMethodsToUse SuplInitTransportMethodNr { get; set; } = SuplInitTransportMethodsToUse.Auto;

        public string Mcc { get; set; } = "001";

        public string Mnc { get; set; } = "01";

        public string Msin { get; set; } = "0123456789";

        public string K { get; set; } = "000102030405060708090A0B0C0D0E0F";

        public bool IngoreUeCapability { get; set; }

        public bool LoggingIncludeL1Messages { get; set; }

        public int SignallingLoggingLevel { get; set; } = 1;

        public bool HasImsPdn { get; set; }

        public bool HasEmergencyPdn { get; set; }

        public TimeSpan IdleTimeBeforeGnssReset { get; set; } = TimeSpan.FromSeconds(1);

        public TimeSpan IdleTimeAfterGnssReset { get; set; } = TimeSpan.FromSeconds(1);

        public ImsSignallingType ImsSignallingType { get; set; } = ImsSignallingType.WithoutPreconditions;

        public AkaVersion AkaVersion { get; set; } = AkaVersion.AkaV1;

        public IpSecEncryptionAlgorithm IpSecEncryptionAlgorithm { get; set; } = IpSecEncryptionAlgorithm.AesCbc;

        public IpSecIntegrityAlgorithm IpSecIntegrityAlgorithm { get; set; } = IpSecIntegrityAlgorithm.HmacSha196;

        /// <summary>Distance of each position fix of the simulated GNSS receiver from the true position.</summary>
        public double FixHorizontalErrorMeters { get; set; } = 5;

        /// <summary>Time the simulated GNSS receiver takes to deliver a fix.</summary>
        public TimeSpan FixResponseTime { get; set; } = TimeSpan.FromSeconds(2);
    }

    /// <summary>The DUT information service, answering from the DUT profile as it is at the time of the call.</summary>
    public class DutInformationService : IDutInformationService
    {
        private readonly DutProfile profile;

        public DutInformationService(DutProfile profile)
        {
            this.profile = profile;
        }

        public DutLbsParameters Lbs => new DutLbsParameters
        {
            MaximumRetryAttemptsNr = profile.MaximumRetryAttemptsNr,
            PreferredGnssStandardNr = profile.PreferredGnssStandardNr,
            SuplInitTransportMethodNr = profile.SuplInitTransportMethodNr
        };

        public DutParameters Parameters => new DutParameters
        {
            CommonParameters = new DutCommonParameters
            {
                SuplSslSupported = profile.SuplSslSupported,
                HomeSlpFqdn = profile.HomeSlpFqdn,
                EmergencySlpFqdn = profile.EmergencySlpFqdn,
                SlpPort = profile.SlpPort,
                PdnConfigurationsExtended = new PdnConfigurations { PdnTypes = PdnTypes() },
                IdleTimeBeforeGnssReset = Time.FromTimeSpanStructure(profile.IdleTimeBeforeGnssReset),
                IdleTimeAfterGnssReset = Time.FromTimeSpanStructure(profile.IdleTimeAfterGnssReset),
                SignallingType = profile.ImsSignallingType,
                AkaVersionValue = profile.AkaVersion,
                IpsecEncryptionAlgorithm = profile.IpSecEncryptionAlgorithm,
                IpsecIntegrityAlgorithm = profile.IpSecIntegrityAlgorithm
            }
        };

        public DutRrmParameters Rrm => new DutRrmParameters
        {
            IngoreUeCapability = profile.IngoreUeCapability,
            LoggingIncludeL1Messages = profile.LoggingIncludeL1Messages,
            SignallingLoggingLevel = profile.SignallingLoggingLevel
        };

        public SimCard GetActiveSimCard() => new SimCard
        {
            Mcc = new SimCardValue(profile.Mcc),
            Mnc = new SimCardValue(profile.Mnc),
            Msin = new SimCardValue(profile.Msin),
            K = new SimCardValue(profile.K)
        };

        public T Get<T>(Guid key)
        {
            if (key == DutProfile.SuplCapabilitiesKey)
            {
                return (T)(object)profile.SuplCapabilities;
            }

            throw new KeyNotFoundException($"The DUT settings hold nothing under {key}.");
        }

        private ICollection<PdnType> PdnTypes()
        {
            var types = new List<PdnType> { PdnType.Internet };
            if (profile.HasImsPdn)
            {
                types.Add(PdnType.Ims);
            }

            if (profile.HasEmergencyPdn)
            {
                types.Add(PdnType.Emergency);
            }

            return types;
        }
    }
}

/*
 * Creates the IMS service, restarts and configures it from the DUT parameters, and waits for the
 * DUT's IMS client to register. The service is created in the constructor, so ConfigureImsService
 * and WaitforImsRegistration act on it. A failed registration stops the test only when emergency
 * support is mandatory.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Ims
{
    using System;
    using Exception;
    using HelperInterfaces;
    using Mrt.DeviceApi.SharedLib.CommonFramework;
    using Mrt.DeviceApi.SharedLib.DataServices.Dfa.Ims;
    using Mrt.DeviceApi.SharedLib.Logging;
    using Rs.Mrt.Common.Data.Imsservercontrol.Ims;

    public class ImsSignaling
    {
        private readonly ILbsCommonServiceProvider commonServiceProvider;
        private readonly ImsControlServiceConfigurator imsConfigurator;

        public ImsSignaling(ILbsCommonServiceProvider commonServiceProvider)
        {
            // Checked early so that a null provider fails here rather than at the ImsConfigurator
            // access below.
            if (commonServiceProvider is null)
            {
                throw new ArgumentNullException(nameof(commonServiceProvider), "commonServiceProvider is null in ImsSignaling");
            }
            this.commonServiceProvider = commonServiceProvider;
            imsConfigurator = this.commonServiceProvider.ImsConfigurator;
            imsConfigurator.CreateImsService(this.commonServiceProvider.DfaAccess);
        }

        public void ConfigureImsService()
        {
            DslTrace.Information("Stop IMS", nameof(ConfigureImsService));
            // Stops and then starts the service, with a 1 s dispatcher sleep after each, before
            // any setting is written.
            imsConfigurator.Stop();
            commonServiceProvider.DispatcherSleep(1000);
            DslTrace.Information("Start IMS", nameof(ConfigureImsService));
            imsConfigurator.Start();
            commonServiceProvider.DispatcherSleep(1000);
            // Each setting is converted by the ImsExtension methods, so unknown values fall back
            // to AkaDigest, NotSpecified and NullAlg.
            imsConfigurator.ImsConfigurator.NetworkConfigurator.AuthenticationScheme =
                commonServiceProvider.DutInformationService.Parameters.CommonParameters.AkaVersionValue.ToImsAuthenticationScheme();
            imsConfigurator.ImsConfigurator.NetworkConfigurator.IpSecEncryptionAlgorithm = commonServiceProvider.DutInformationService.Parameters.CommonParameters.IpsecEncryptionAlgorithm
                .ToImsIpSecEncryptionAlgorithm();
            imsConfigurator.ImsConfigurator.NetworkConfigurator.IpSecIntegrityAlgorithm = commonServiceProvider.DutInformationService.Parameters.CommonParameters.IpsecIntegrityAlgorithm
                .ToImsIpSecIntegrityAlgorithm();
        }
        public void WaitforImsRegistration(bool emergencyMandatory)
        {
            // Waits up to 120 s for a client; any result other than Completed counts as not
            // registered.
            var sequenceState = imsConfigurator.ImsConfigurator.WaitForClient(TimeSpan.FromSeconds(120));
            if (sequenceState == SequenceState.Completed)
            {
                DslReport.Information("IMS Client registered");
                commonServiceProvider.DispatcherSleep(2000);
            }
            else
            {
                DslReport.Warning("IMS Client not registered");
                // Without the emergency requirement, a failed registration is only a warning and
                // the method returns normally.
                if (emergencyMandatory)
                {
                    throw new TestRecoveryException("IMS Client not registered, Emergency mandatory");
                }
            }
        }
    }
}

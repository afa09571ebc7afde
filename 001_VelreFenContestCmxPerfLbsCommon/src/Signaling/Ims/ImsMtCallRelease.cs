using VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Exception;
using VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces;
using VelreFen.Mrt.DeviceApi.SharedLib.Logging;
using VelreFen.Mrt.DeviceApi.SharedLib.CommonFramework;
using System.Linq;
using Rs.Mrt.Data.Imsservercontrol.Ims.Virtualue.Call;
using Rs.Mrt.Data.Imsservercontrol.Ims.Virtualue;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Ims
{
    /// <summary>
    /// Lbs Step Impl for releasing a Mt IMS Call on Virtual UE
    /// Use this for give actual call to be released via 'ReleaseCall'
    /// use 'Reason' property to give proper release reason
    /// </summary>
    public class ImsMtCallRelease
    {
        private readonly ILbsCommonServiceProvider commonServiceProvider;

        /// <summary>
        /// call index which should be used to Release a MT IMS call
        /// </summary>
        public int CallIndex { get; set; } = 0;

        /// <summary>
        /// Release Reason
        /// </summary>
        public string Reason { get; set; } = "User Triggered";

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="commonServiceProvider"></param>
        public ImsMtCallRelease(ILbsCommonServiceProvider commonServiceProvider)
        {
            // Only the provider is stored; the virtual UE configurator is looked up again on every
            // release.
            this.commonServiceProvider = commonServiceProvider;
        }

        /// <summary>
        /// Release MT Call
        /// </summary>
        public void ReleaseMtCall()
        {
            // The request takes the Reason value as it is when this method runs, so set it before
            // calling.
            ReleaseCallRequest request = new ReleaseCallRequest()
            {
                Reason = Reason,
            };
            // The first virtual UE configurator is always used; First throws if there is none.
            var virtualUeConfig = commonServiceProvider.ImsConfigurator.ImsConfigurator.VirtualUeConfigurators.First();
            DslReport.Information("Releasing MT Call");
            // CallIndex picks which call on that virtual UE is released; by default it is 0.
            SequenceState result = virtualUeConfig.ReleaseCall(CallIndex, request);
            // Any state other than Successful ends the test rather than returning to the caller.
            if (result != SequenceState.Successful)
            {
                throw new TestAbortException("IMS MT call Release failed");
            }
        }
    }
}

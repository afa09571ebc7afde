using Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config;
using VelreFen.Mrt.DeviceApi.SharedLib.Mmf;
using Mmf = Rs.Mrt.Testenvironment.Signaling.Sri.Mmf;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.MMF
{
    /// <summary>
    /// XML
    /// </summary>
    public class RrcXmlFactory : IMmfRuleRequest
    {
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="xmlfile">The XML file path.</param>
        /// <param name="mmrApplyOn">Where to apply the mutation.</param>
        public RrcXmlFactory(string xmlfile, Mmf.Config.CreateRuleRequest.Types.MmrApplyOn mmrApplyOn = default(Mmf.Config.CreateRuleRequest.Types.MmrApplyOn))
        {
            // The rule text comes from the XML file through MmfHelper. Any load or parse failure
            // comes out of this constructor.
            MmfRule = MmfHelper.LoadXml(xmlfile).ToMmfRule();
            // If omitted, ApplyOn takes the enum's default member.
            ApplyOn = mmrApplyOn;
            // The mode is always UE mode, whatever the file holds.
            MmrMode = Mmf.Config.CreateRuleRequest.Types.MmrMode.UeMode;
        }

        /// <summary>
        /// Defines the applying mode for this rule request (we currently only support UE Mode).
        /// </summary>
        public Mmf.Config.CreateRuleRequest.Types.MmrMode MmrMode { get; set; }

        /// <summary>
        /// Where to apply the mutation (signaling egress / ingress).
        /// </summary>
        public Mmf.Config.CreateRuleRequest.Types.MmrApplyOn ApplyOn { get; set; }

        /// <summary>
        /// The mmf rule package content.
        /// </summary>
        public string MmfRule { get; set; }
    }
}

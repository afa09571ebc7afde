/*
 * Turns an XML file from the DefaultXMLs folder into rule text with no field edits, targeting Dlr
 * in Loop mode. Unlike the SIB1 and reconfiguration factories, it calls ToMmfRule without an
 * argument.
 */
using VelreFen.Mrt.DeviceApi.SharedLib.Mmf;
using static Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.MMF
{
    public class NrXmlFactory : IMmfRuleRequest
    {
        public NrXmlFactory(string xmlfile)
        {
            this.MmfRule = MmfHelper.LoadXml(xmlfile).ToMmfRule();
            this.ApplyOn = MmrApplyOn.Dlr;
            this.MmrMode = MmrMode.Loop;
        }
        public MmrMode MmrMode { get; set; }

        public MmrApplyOn ApplyOn { get; set; }

        public string MmfRule { get; set; }
    }
}

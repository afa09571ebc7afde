// Stand-in for the instrument's MMF helper library: the rule string of a message (its XML form) for the MMF configurator.
using System;
using System.Xml.Linq;
using VelreFen.Mrt.DeviceApi.SharedLib.MddbHelper;

namespace VelreFen.Mrt.DeviceApi.SharedLib.Mmf
{
    public static class MddbMmfRuleExtensions
    {
        /// <summary>
        /// The rule: the message's XML form with the protocol and whether the rule carries the whole message
        /// (true) or only the members the tree holds (false), ended by a line break.
        /// </summary>
        public static string ToMmfRule(this MddbNode message, bool wholeMessage = false)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message), "no message to make a rule of");
            }

            var root = message.ToXml();
            root.SetAttributeValue("protocol", message.Protocol);
            root.SetAttributeValue("wholeMessage", wholeMessage ? "true" : "false");
            return root + "\n";
        }

        /// <summary>The rule of a message template (XML form with a protocol attribute); carries the whole message.</summary>
        public static string ToMmfRule(this XDocument document) => document.ToMddbObject().ToMmfRule(true);
    }
}

// Stand-in for the radio test instrument: its message modification framework (active MMF rules).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using VelreFen.Mrt.DeviceApi.SharedLib.Mmf;
using static Rs.Mrt.Testenvironment.Signaling.Sri.Mmf.Config.CreateRuleRequest.Types;

namespace VelreFen.Mrt.DeviceApi.Simulation
{
    /// <summary>The active rules. Rules the simulated network acts on: a reconfiguration carrying an NR measurement object (B1).</summary>
    internal sealed class SimMmf : IMmfService, IMmfConfigurator
    {
        private readonly SimulatedInstrument instrument;
        private readonly Dictionary<int, (MmrMode Mode, MmrApplyOn ApplyOn, string Rule)> rules = new Dictionary<int, (MmrMode, MmrApplyOn, string)>();
        private int nextId = 1;

        public SimMmf(SimulatedInstrument instrument) => this.instrument = instrument;

        public int Count => rules.Count;

        /// <summary>
        /// Stores the rule text with its mode and apply-on setting and changes no message the
        /// simulated network sends, where the instrument's MMF modifies the messages a rule
        /// matches; only NrMeasurementThreshold reads the stored text back.
        /// </summary>
        public IMmfRuleIdentifier ActivateRule(IMmfRuleRequest rule)
        {
            if (rule?.MmfRule == null)
            {
                throw new ArgumentException("An MMF rule needs its rule text", nameof(rule));
            }

            var id = nextId++;
            rules[id] = (rule.MmrMode, rule.ApplyOn, rule.MmfRule);
            instrument.Log($"MMF rule {id} active ({rule.GetType().Name}, {rule.MmrMode}, {rule.ApplyOn})");
            return new Identifier(id);
        }

        public void DeleteRule(IMmfRuleIdentifier ruleIdentifier)
        {
            if (ruleIdentifier == null || !rules.Remove(ruleIdentifier.RuleId))
            {
                throw new ArgumentException("No such MMF rule", nameof(ruleIdentifier));
            }

            instrument.Log($"MMF rule {ruleIdentifier.RuleId} deleted");
        }

        public void Clear() => rules.Clear();

        /// <summary>
        /// The B1 threshold (RSRP index) of the NR measurement an active rule adds to the RRC connection
        /// reconfiguration, or null when no rule configures an NR measurement.
        /// </summary>
        public int? NrMeasurementThreshold()
        {
            foreach (var rule in rules.Values)
            {
                var root = TryParse(rule.Rule);
                if (root == null || root.Name.LocalName != "RRCConnectionReconfiguration" || !root.Descendants("measObjectNR_r15").Any())
                {
                    continue;
                }

                var threshold = root.Descendants("nr_RSRP_r15").FirstOrDefault();
                return threshold != null && int.TryParse(threshold.Value.Trim(), out var value) ? value : 0;
            }

            return null;
        }

        private static XElement TryParse(string rule)
        {
            if (string.IsNullOrWhiteSpace(rule) || !rule.TrimStart().StartsWith("<", StringComparison.Ordinal))
            {
                return null;
            }

            try
            {
                return XElement.Parse(rule);
            }
            catch (XmlException)
            {
                return null;
            }
        }

        private sealed class Identifier : IMmfRuleIdentifier
        {
            public Identifier(int ruleId) => RuleId = ruleId;

            public int RuleId { get; }
        }
    }
}

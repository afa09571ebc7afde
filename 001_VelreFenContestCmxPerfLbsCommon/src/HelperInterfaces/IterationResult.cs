/*
 * Adds an LBS server iteration status and a verdict to the base Result, and exposes Success and
 * Message through IIterationResult.
 */
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CommonTypes;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces
{
    public class IterationResult : Result, IIterationResult
    {
        /// <summary>
        /// The explicit members forward to the base Result properties, which the public constructor
        /// assigns.
        /// </summary>
        bool IIterationResult.Success => Success;

        string IIterationResult.Message => Message;

        /// <summary>
        /// The chained call fixes IterationVerdict to Inconclusive. The body then also sets
        /// Success, which the private overload leaves unassigned.
        /// </summary>
        public IterationResult(LbsServerIterationStatus lbsServerIterationStatus, bool success, string message) : this(
            lbsServerIterationStatus, success, message, Verdict.Inconclusive)
        {
            LbsServerIterationStatus = lbsServerIterationStatus;
            Success = success;
            Message = message;
        }

        private IterationResult(LbsServerIterationStatus lbsServerIterationStatus, bool success, string message,
            Verdict iterationVerdict)
        {
            LbsServerIterationStatus = lbsServerIterationStatus;
            Message = message;
            IterationVerdict = iterationVerdict;
        }

        public LbsServerIterationStatus LbsServerIterationStatus { get; }
        public Verdict IterationVerdict { get; }
    }
}

/*
 * Holds an immutable AT command request: the command text, whether a response is expected, a
 * timeout and a description. The constructors chain so that shorter overloads fill in defaults.
 */
using System;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces
{
    public class AtCommandRequest : IAtCommandRequest
    {
        /// <summary>
        /// Chains through the private overload, which sets a 90-second timeout and an empty
        /// description.
        /// </summary>
        public AtCommandRequest(string command, bool expectResponse) :
            this(command, expectResponse, new TimeSpan(0, 0, 90))
        {
        }

        public AtCommandRequest(string command, bool expectResponse, TimeSpan timeout, string commandDescription)
        {
            Command = command;
            ExpectResponse = expectResponse;
            CommandDescription = commandDescription;
            Timeout = timeout;
        }

        private AtCommandRequest(string command, bool expectResponse, TimeSpan timeout) : this(command, expectResponse,
            timeout, string.Empty)
        {
        }

        public bool ExpectResponse { get; }
        public string Command { get; }
        public string CommandDescription { get; }
        public TimeSpan Timeout { get; }
    }
}

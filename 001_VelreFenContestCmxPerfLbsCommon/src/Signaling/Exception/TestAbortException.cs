/*
 * Defines the exception thrown here when a peer message never arrives, its listener lacks a
 * matching event, or an IMS MT call fails to set up.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Exception
{
    #region using directives

    using System;
    using System.Runtime.Serialization;

    #endregion using directives

    [Serializable]
	/// <summary>
    /// This exception cause CMX Fails the test
	/// </summary>
	public class TestAbortException : System.Exception
    {
        public TestAbortException(string message) : base(message)
        {
        }

        public TestAbortException()
        {
        }

        public TestAbortException(string message, System.Exception exception) : base(message, exception)
        {
        }

		/// <summary>
		/// Deserialization constructor; the base class restores the message and inner exception.
		/// </summary>
		protected TestAbortException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
    }
}

/*
 * Defines the exception thrown when an IMS MO call cannot be set up, or when IMS registration
 * fails while emergency support is mandatory.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Exception
{
    #region using directives

    using System;
    using System.Runtime.Serialization;

    #endregion using directives

    [Serializable]
	/// <summary>
    /// This exception cause CMX will trigger the recovery
	/// </summary>
	public class TestRecoveryException : System.Exception
    {
        public TestRecoveryException(string message) : base(message)
        {
        }

        public TestRecoveryException()
        {
        }

        public TestRecoveryException(string message, System.Exception exception) : base(message, exception)
        {
        }

		/// <summary>
		/// Deserialization constructor; the base class restores the message and inner exception
		/// from the serialized data.
		/// </summary>
		protected TestRecoveryException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}

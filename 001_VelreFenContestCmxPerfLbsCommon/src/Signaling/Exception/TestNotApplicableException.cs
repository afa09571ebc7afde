/*
 * Declares an exception type with the same four constructors as the abort and recovery exceptions;
 * it adds no data, so its meaning lies only in its type.
 */
namespace VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Exception
{
    #region using directives

    using System;
    using System.Runtime.Serialization;

    #endregion using directives

    [Serializable]
	/// <summary>
    /// This exception cause CMX Skip the test
	/// </summary>
	public class TestNotApplicableException : System.Exception
    {
        public TestNotApplicableException(string message) : base(message)
        {
        }

        public TestNotApplicableException()
        {
        }

        public TestNotApplicableException(string message, System.Exception exception) : base(message, exception)
        {
        }

		/// <summary>
		/// Deserialization constructor that goes with the Serializable mark; the base class
		/// restores the state.
		/// </summary>
		protected TestNotApplicableException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}

// Stand-in for the device API's common framework: sequence states, the pub/sub stream contract and value conversions.
using System;
using Rs.Mrt.Common;

namespace VelreFen.Mrt.DeviceApi.SharedLib.CommonFramework
{
    /// <summary>
    /// State of a waiting sequence. NAS/AS waits end Successful, IMS waits end Completed, the code's own
    /// sequence machines use SuccessfulCompleted; a wait that times out ends FailedCompleted.
    /// </summary>
    public enum SequenceState
    {
        Initial = 0,
        Waiting = 1,
        Successful = 2,
        Completed = 3,
        SuccessfulCompleted = 4,
        FailedCompleted = 5,
    }

    public interface ISequenceMachine
    {
        SequenceState State { get; }

        bool WaitForCriteriaCompletion(TimeSpan timeout, Func<bool> completionCriteria);
    }

    /// <summary>A stream of published messages; the returned object ends the subscription.</summary>
    public interface IPubSubService<T>
    {
        IDisposable Subscribe(Action<T> handler);
    }

    public static class ValueExtensions
    {
        public static StringUtf8Value ToSriStringUtf8Type(this string value) => new StringUtf8Value { Value = value };
    }
}

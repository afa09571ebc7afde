// Stand-in for the radio test instrument: its clock and event queue; waits run in instrument time, not wall time.
using System;
using System.Collections.Generic;
using VelreFen.Mrt.DeviceApi.ServiceProvider;
using VelreFen.Mrt.DeviceApi.SharedLib.CommonFramework;

namespace VelreFen.Mrt.DeviceApi.Simulation
{
    /// <summary>
    /// Instrument time and the events due at given instants. Time moves only while events are dispatched:
    /// to the next event, or to the end of a wait when nothing is due before it.
    /// </summary>
    internal sealed class SimClock : IDapiSynchronousDispatcher
    {
        private readonly SortedDictionary<(TimeSpan At, long Sequence), (string What, Action Action)> queue =
            new SortedDictionary<(TimeSpan, long), (string, Action)>();

        private long sequence;

        public TimeSpan Now { get; private set; }

        public int Pending => queue.Count;

        /// <summary>Runs <paramref name="action"/> when the clock reaches now + <paramref name="delay"/>.</summary>
        public void After(TimeSpan delay, string what, Action action)
        {
            queue.Add((Now + delay, sequence++), (what, action));
        }

        public void After(double seconds, string what, Action action) => After(TimeSpan.FromSeconds(seconds), what, action);

        /// <summary>Lets time pass without running events (a call that blocks); events falling due run at the next dispatch.</summary>
        public void Advance(TimeSpan duration) => Now += duration;

        /// <summary>Drops every event not yet run.</summary>
        public void Clear() => queue.Clear();

        /// <summary>
        /// Runs the events due within <paramref name="timeout"/>, in time order, on the calling thread. <paramref name="stop"/>
        /// is checked before each event; an exception from an event ends the wait and reaches the caller.
        /// </summary>
        public bool DispatchEvents(TimeSpan timeout, Func<bool> stop)
        {
            stop = stop ?? (() => false);
            var deadline = timeout < TimeSpan.Zero ? Now : (TimeSpan.MaxValue - Now < timeout ? TimeSpan.MaxValue : Now + timeout);
            while (true)
            {
                if (stop())
                {
                    return true;
                }

                if (queue.Count == 0)
                {
                    break;
                }

                var next = FirstKey();
                if (next.At > deadline)
                {
                    break;
                }

                var entry = queue[next];
                queue.Remove(next);
                if (next.At > Now)
                {
                    Now = next.At;
                }

                entry.Action();
            }

            if (deadline != TimeSpan.MaxValue && deadline > Now)
            {
                Now = deadline;
            }

            return stop();
        }

        /// <summary>A wait of the device API: Successful (or <paramref name="done"/>) when the criteria hold in time, FailedCompleted otherwise.</summary>
        public SequenceState Wait(TimeSpan timeout, Func<bool> criteria, SequenceState done = SequenceState.Successful)
        {
            return DispatchEvents(timeout, criteria) ? done : SequenceState.FailedCompleted;
        }

        private (TimeSpan At, long Sequence) FirstKey()
        {
            using (var e = queue.Keys.GetEnumerator())
            {
                e.MoveNext();
                return e.Current;
            }
        }
    }

    /// <summary>A pub/sub stream: handlers run synchronously when the instrument publishes, inside a dispatch.</summary>
    internal sealed class SimStream<T> : IPubSubService<T>
    {
        private readonly List<Action<T>> handlers = new List<Action<T>>();

        public IDisposable Subscribe(Action<T> handler)
        {
            handlers.Add(handler);
            return new Subscription(() => handlers.Remove(handler));
        }

        public void Publish(T message)
        {
            foreach (var handler in handlers.ToArray())
            {
                if (handlers.Contains(handler))
                {
                    handler(message);
                }
            }
        }

        private sealed class Subscription : IDisposable
        {
            private Action unsubscribe;

            public Subscription(Action unsubscribe) => this.unsubscribe = unsubscribe;

            public void Dispose()
            {
                unsubscribe?.Invoke();
                unsubscribe = null;
            }
        }
    }
}

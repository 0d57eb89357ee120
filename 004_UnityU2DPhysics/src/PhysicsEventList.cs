/*
 * Two copies of one subscriber list, one for parameterless handlers and one that passes an
 * argument; PhysicsPose keeps its static PoseCreated hook in the generic form. Add appends, Remove
 * swaps, and Invoke copies the subscribers into a buffer chosen by the current nesting depth.
 */
using System;
using System.Collections.Generic;

namespace Unity.U2D.Physics
{
    // Subscriber lists that are safe against re-entrancy: a handler can subscribe or
    // unsubscribe from within an invocation, in any nesting, because invocation walks
    // a snapshot of the subscribers taken when it starts. Removal swaps the last entry
    // into the vacated slot.

    internal sealed class PhysicsEventList
    {
        readonly List<Action> m_Subscribers = new();
        readonly List<List<Action>> m_DispatchBuffers = new();
        /// <summary>
        /// Number of invocations in progress, which is also the index of the next buffer to rent.
        /// </summary>
        int m_Depth;

        public void Add(Action handler)
        {
            if (handler == null)
                return;

            // A handler appended during an invocation is not part of its snapshot and
            // runs from the next invocation on.
            m_Subscribers.Add(handler);
        }

        public void Remove(Action handler)
        {
            if (handler == null)
                return;

            // With duplicates, the most recent registration is removed. Swapping the last entry in
            // changes the order later invocations run in.
            var slot = m_Subscribers.LastIndexOf(handler);
            if (slot < 0)
                return;

            var last = m_Subscribers.Count - 1;
            m_Subscribers[slot] = m_Subscribers[last];
            m_Subscribers.RemoveAt(last);
        }

        public void Invoke()
        {
            // The count is read once, so the snapshot covers exactly the handlers present when the
            // call started.
            var count = m_Subscribers.Count;
            if (count == 0)
                return;

            var snapshot = RentDispatchBuffer();
            try
            {
                // The whole snapshot is filled before any handler runs, so a handler removed
                // during this invocation still runs in it.
                for (var index = 0; index < count; ++index)
                    snapshot.Add(m_Subscribers[index]);

                for (var index = 0; index < count; ++index)
                    snapshot[index]();
            }
            finally
            {
                // Runs even when a handler throws. The exception propagates and later handlers in
                // the snapshot are skipped, but the depth is restored.
                snapshot.Clear();
                --m_Depth;
            }
        }

        /// <summary>
        /// Leaves any snapshot in progress untouched, so an invocation already running finishes its
        /// handlers.
        /// </summary>
        public void Clear() => m_Subscribers.Clear();

        public int count => m_Subscribers.Count;

        // Rented by depth rather than once, so a handler that invokes the list it is itself
        // subscribed to does not walk a buffer being cleared and refilled underneath it.
        List<Action> RentDispatchBuffer()
        {
            while (m_DispatchBuffers.Count <= m_Depth)
                m_DispatchBuffers.Add(new List<Action>());
            // Example: an outer Invoke rents buffer 0 and raises the depth to 1; a nested Invoke
            // from one of its handlers rents buffer 1.
            return m_DispatchBuffers[m_Depth++];
        }

    }

    /// <summary>
    /// Same behaviour as the parameterless list, with every handler receiving the argument given to
    /// Invoke.
    /// </summary>
    internal sealed class PhysicsEventList<T>
    {
        readonly List<Action<T>> m_Subscribers = new();
        readonly List<List<Action<T>>> m_DispatchBuffers = new();
        int m_Depth;

        public void Add(Action<T> handler)
        {
            if (handler == null)
                return;

            // A handler appended during an invocation is not part of its snapshot and
            // runs from the next invocation on.
            m_Subscribers.Add(handler);
        }

        public void Remove(Action<T> handler)
        {
            if (handler == null)
                return;

            var slot = m_Subscribers.LastIndexOf(handler);
            if (slot < 0)
                return;

            var last = m_Subscribers.Count - 1;
            m_Subscribers[slot] = m_Subscribers[last];
            m_Subscribers.RemoveAt(last);
        }

        public void Invoke(T argument)
        {
            var count = m_Subscribers.Count;
            if (count == 0)
                return;

            var snapshot = RentDispatchBuffer();
            try
            {
                for (var index = 0; index < count; ++index)
                    snapshot.Add(m_Subscribers[index]);

                for (var index = 0; index < count; ++index)
                    snapshot[index](argument);
            }
            finally
            {
                snapshot.Clear();
                --m_Depth;
            }
        }

        public void Clear() => m_Subscribers.Clear();

        public int count => m_Subscribers.Count;

        // Rented by depth rather than once, so a handler that invokes the list it is itself
        // subscribed to does not walk a buffer being cleared and refilled underneath it.
        List<Action<T>> RentDispatchBuffer()
        {
            while (m_DispatchBuffers.Count <= m_Depth)
                m_DispatchBuffers.Add(new List<Action<T>>());
            return m_DispatchBuffers[m_Depth++];
        }

    }
}

/*
 * Pairs a byte array with a set of actions and runs all the actions, collecting failures rather
 * than stopping at the first.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace IxdaRex
{
    /// <summary>
    /// Represents zip data together with its callbacks.
    /// </summary>
    public sealed class EditorStream
    {
        private readonly List<Action> callbackList = new List<Action>();

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly byte[] zipData;

        /// <summary>
        /// The array is kept by reference, not copied; the callbacks are copied into the list at
        /// construction.
        /// </summary>
        public EditorStream(byte[] data, IEnumerable<Action> callbacks)
        {
            this.zipData = data;
            callbackList.AddRange(callbacks);
        }

        public byte[] ZipData { get { return this.zipData; } }

        /// <summary>
        /// Runs all callbacks.
        /// </summary>
        /// <exception cref="AggregateException">回调函数执行过程中发生异常</exception>
        public void RunCallbacks()
        {
            List<Exception> exceptions = new List<Exception>();
            foreach (var callback in callbackList)
            {
                try
                {
                    callback();
                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                }
            }
            ;
            // A single failure is rethrown as is, two or more are wrapped in one
            // AggregateException, and none means a normal return.
            if (exceptions.Count == 1) throw exceptions.First();
            if (exceptions.Any()) throw new AggregateException(exceptions);
        }
    }
}

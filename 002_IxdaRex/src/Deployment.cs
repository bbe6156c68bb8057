/*
 * Holds a finished zip byte array together with callbacks to run once the caller has used it.
 * EditorService creates it with a callback that truncates the log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace IxdaRex
{
    public sealed class Deployment
    {
        private readonly List<Action> m_onComplete =
            new List<Action>();
        private readonly byte[] f_zippedBundles;

        public Deployment(byte[] zippedBundles, IEnumerable<Action> onComplete)
        {
            f_zippedBundles = zippedBundles;
            m_onComplete.AddRange(onComplete);
        }

        public byte[] ZipData
        {
            get { return f_zippedBundles; }
        }


        /// <summary>
        /// Runs every callback even if earlier ones fail. With one failure, that exception is
        /// thrown. With several, they are wrapped in an AggregateException. With none, the method
        /// returns normally.
        /// </summary>
        public void IncreaseConfig()
        {
            var exceptions = new List<Exception>();

            foreach (var onComplete in m_onComplete) {
                try {
                    onComplete();
                } catch (Exception ex) {
                    exceptions.Add(ex);
                }
            };

            if (exceptions.Count == 1) {
                throw exceptions.First();
            } else if (exceptions.Any()) {
                throw new AggregateException(exceptions);
            }
        }
    }
}

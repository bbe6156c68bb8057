using System.Collections.Generic;
using System.Threading.Tasks.Dataflow;

namespace IxdaRex
{
	internal static class NodeDictionary
    {
        /// <summary>
        /// Receives all items currently available in the queue.
        /// </summary>
        /// <typeparam name="squeueType"></typeparam>
        /// <param name="queue"></param>
        /// <param name="arccolldata"></param>
        /// <returns></returns>
        public static bool DrainAll<squeueType>(this IReceivableSourceBlock<squeueType> queue, out IList<squeueType> arccolldata)
        {
            // TryReceive takes only what is available now and never waits, so items that arrive
            // later stay in the queue.
            IList<squeueType> archives = new List<squeueType>();
            squeueType file = default(squeueType);
            while (DataflowBlock.TryReceive<squeueType>(queue, out file))
            {
                archives.Add(file);
            }
            ;
            arccolldata = archives;
            // The list is always returned, even when empty; the result says whether anything was
            // received.
            return arccolldata.Count > 0;
        }
    }
}

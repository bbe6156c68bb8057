using System.Collections.Generic;
using IxdaRex;

namespace WebInterface
{
    /// <summary>
    /// Holds targets and summaries for the web view, each keyed by string; both dictionaries start
    /// empty.
    /// </summary>
    public class WebView
    {
        public Dictionary<string, ToolbarQueue> Targets = new Dictionary<string, ToolbarQueue>();
        public Dictionary<string, PartitionInvoker> Summaries = new Dictionary<string, PartitionInvoker>();
    }
}

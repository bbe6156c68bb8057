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
        public Dictionary<string, DockingPaneDictionary> Targets = new Dictionary<string, DockingPaneDictionary>();
        public Dictionary<string, SelectionDesigner> Summaries = new Dictionary<string, SelectionDesigner>();
    }
}

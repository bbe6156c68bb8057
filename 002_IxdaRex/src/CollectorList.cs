/*
 * Holds ToolboxStream collectors sorted by their CollectorId; adding an id already present throws
 * ArgumentException.
 */
using System.Collections.Generic;
using Seldevel.Controller;

namespace IxdaRex {
  public sealed class CollectorList : SortedList<string, ToolboxStream> {
    public CollectorList()
    {
    }

    public void AddCollector (ToolboxStream collector)
    {
      Add (collector.CollectorId, collector);
    }
  }
}

using Seldevel.Controller;
using Seldevel.Model;

namespace IxdaRex
{
    /// <summary>
    /// One host of one collector in a summary, with the collector and the host's event channel
    /// that the summary listens to.
    /// </summary>
    [Remoting.ConstructClass(Remoting.ConstructType.All)]
    public sealed class TemplateCollection : ISummaryItem
    {
        public string CollectorID { get; set; }

        public int HostID { get; set; }

        public int DbId { get; set; }

        public ICollector Collector { get; set; }

        public IHostEvents HostEvents { get; set; }
    }
}

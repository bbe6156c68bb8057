/*
 * Root object of the JSON log file. The lists start empty, so a new state, or JSON without one of
 * these properties, still has lists to add to.
 */
using System.Collections.Generic;

namespace Seldevel.ExceptionManagement
{
    public class ExceptionLogState
    {
        public List<ExceptionBundle> Bundles { get; set; } =
            new List<ExceptionBundle>();
        public List<ExceptionOccurrence> Occurrences { get; set; } =
            new List<ExceptionOccurrence>();
        public ExceptionLogState() { }
    }
}

/*
 * One record per stack trace hash, collecting the time of each occurrence merged into the log.
 */
using System;
using System.Collections.Generic;

namespace Seldevel.ExceptionManagement
{
    public class ExceptionOccurrence
    {
        public List<DateTime> OccurrenceTimestamps { get; set; } =
            new List<DateTime>();
        public ExceptionOccurrence() { }
        public string ExceptionHash { get; set; }
    }
}

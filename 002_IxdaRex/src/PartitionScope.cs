/*
 * Settable holder that groups an ExceptionBundle, a window, a sheet flag, an optional process id
 * to close and a Boolean TaskCompletionSource that is completed elsewhere.
 */
using System;
using System.Threading.Tasks;
using AppKit;
using Seldevel.ExceptionManagement;

namespace IxdaRex
{
    public sealed class PartitionScope
    {
        public PartitionScope()
        {
        }

        public ExceptionBundle Bundle { get; set; }

        public NSWindow Window { get; set; }

        public TaskCompletionSource<Boolean> tcs { get; set; }

        public Boolean ShowAsWindowSheet { get; set; }

        public Int32? ProcessIdToClose { get; set; }
    }
}

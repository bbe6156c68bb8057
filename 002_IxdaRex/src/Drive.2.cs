/*
 * Declares two void callbacks, one for summary-change arguments and one for a target string.
 */
using Seldevel.Model;
namespace IxdaRex
{
    public delegate void DriveResolver(ISummaryChangedEventArgs args);
    public delegate void DriveType(string target);
}

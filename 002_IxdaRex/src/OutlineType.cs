/*
 * Static slot for SmtpAttachment items, null until some code assigns it.
 */
using ScreenService;
using System.Collections.Generic;
using Seldevel.Alerts;

namespace IxdaRex
{
    internal sealed class OutlineType
    {
        internal static IEnumerable<SmtpAttachment> managerMap;
    }
}

/*
 * Holds one process-wide static IRouteHostStats reference, shared by every reader and null until
 * assigned.
 */
using System.Net.Http;
using AngleSharp.Dom.Html;
using AngleSharp.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Seldevel.Model;
using Seldevel.Utils;
namespace IxdaRex
{
    internal sealed class ActivatorSite
    {
        internal static IRouteHostStats managerMap;
    }
}

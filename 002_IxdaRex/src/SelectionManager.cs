/*
 * Delegate receiving IRouteChangeEventArgs; as a multicast delegate it can chain several handlers,
 * which run in subscription order.
 */
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Seldevel.Alerts;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;

namespace IxdaRex
{
	public delegate void SelectionManager (IRouteChangeEventArgs args);
}

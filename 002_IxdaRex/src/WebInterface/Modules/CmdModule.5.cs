/*
 * Routes a collector-view request: the "id" query value picks either a summary invoker (ids with
 * the summary prefix) or a collector view model from WebServer, and both, one left null, go to
 * WebServer.GetResponse.
 */
using System;
using System.Dynamic;
using System.IO;
using System.Text;
using NGraphics;
using Nancy;
using Nancy.IO;
using Nancy.ErrorHandling;
using Nancy.Responses;
using Nancy.Responses.Negotiation;
using Nancy.Helpers;


using System.Collections.Concurrent;

using NLog;

using Seldevel;
using Seldevel.Model;
using Seldevel.Controller;


using IxdaRex;


namespace WebInterface.Modules
{
	public partial class CmdModule: NancyModule
	{
		/// <summary>
		/// An empty id leaves both values null for GetResponse.
		/// </summary>
		private dynamic GetCollectorView (dynamic parameters)		{			object a = ((string)(Request.Query["id"]));			ToolbarQueue b = null;			PartitionInvoker c = null;			if ((((string)(a)) == string.Empty))				{				}			else if ((((string)(a)).StartsWith(((WebServer.SummaryQuery))) == true))				{					c = WebServer.GetSummary(((string)(a)));				}			else				{					b = WebServer.GetVMforCollector(((string)(a)));				}			return ((object)(WebServer.GetResponse(b, c, Request, true)));
		}
		/// <summary>
		/// Runs the action at once; the interval is ignored.
		/// </summary>
		private static void Debounce (Action a, TimeSpan t){			a();
		}

		/// <summary>
		/// Runs the action at once; the interval is ignored.
		/// </summary>
		private static void Throttle (Action a, TimeSpan t){			a();
		}

		public class Utf8StringWriter : StringWriter
		{			public Utf8StringWriter()
			{			}
			/// <summary>
			/// StringWriter reports UTF-16 by default; this reports UTF-8 instead.
			/// </summary>
			public override Encoding Encoding
			{				get 					{					return ((Encoding)(System.Text.Encoding.UTF8));
					}			}
		}
	}
}

/*
 * Delegate receiving an alert with its action and condition, a FileDictionary state, a flag for
 * whether the condition changed, and the trace event args. As a multicast delegate, every
 * subscribed handler gets the same arguments in order.
 */
using Seldevel.Alerts;
using Seldevel.Model;
using System.Timers;
using Seldevel.PacketGenerator;
using Seldevel.Persistence;
using Seldevel.ExceptionManagement;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using ScreenService;
using MimeKit.Utils;
using System.Net.Mail;
using MailKit;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using Seldevel.Settings.Server;

namespace IxdaRex
{
	public delegate void StreamAttribute (Alert alert, AlertAction action, AlertCondition condition, FileDictionary state, bool conditionDidChange, ITraceEventArgs traceEventArgs);
}

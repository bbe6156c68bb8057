/*
 * Sends alert emails from a background loop. PerformAction only sets `_pendingEmailSend` and
 * returns. A long-running loop started by PerformStart waits on that event and then calls
 * DoSendEmailTask, which renders the subject, an HTML body and a text body from Mustache templates
 * and sends them through SmtpUtil. While the bodies render, the `attach_*` inline tags report
 * AttachTokens through callbacks. Duplicates are dropped, and CreateFromToken turns each remaining
 * token into a PNG graph image or an exported data stream. PerformStop wakes the loop through the
 * shared events and the cancellation token, and GetTemplateVariables lists the placeholders a
 * template may use as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.Common;
using Seldevel.Controller;
using System.Runtime.Remoting;
using MetaUI;
using LiteHtmlSharp;
using Seldevel.Settings;
using MimeKit;
using MailKit.Net.Smtp;
using MailKit;
using Seldevel.Model;
using System.Data.SQLite;
using Mustache;
using Mono.Posix;
using Seldevel.Licensing;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Seldevel.Settings.Server;
using Seldevel.Utils;

namespace Seldevel.Alerts.Actions
{      
    public partial class SendEmail : AlertAction
    {
        /// <summary>
        /// GetScreenshot obtains every drawing surface through the delegate held in
        /// CreatePlatformCanvas, so that property must be assigned before any image attachment is
        /// built.
        /// </summary>
        public delegate NGraphics.IImageCanvas CreatePlatformCanvasDelegate(
            NGraphics.Size size);
        /// <summary>
        /// Only the "data" branch of CreateFromToken invokes this callback; its four outputs go
        /// straight into the data export call.
        /// </summary>
        public delegate void PP2ExportPlatformInfoDelegate(out string machineInfo, out IxdaRex.PcitureResolver platform, out string os, out string build);

        /// <summary>
        /// Used when an `attach_data` tag has no `of_last`; it is parsed back through
        /// TimeSpanParser exactly like a value written in a template.
        /// </summary>
        public static string DEFAULT_OF_LAST = TimeSpan.FromMinutes(60).ToDisplayString();
        public static double DEFAULT_IMAGE_WIDTH = 700;
        public static double DEFAULT_TIMEGRAPH_HEIGHT = 200;

        public override string TypeID { get { return "Seldevel.Alerts.Actions.SendEmail"; } }
        public override string TypeName { get { return "Email";} }

        /// <summary>
        /// Seconds SendMailServicer waits after a failed send before trying again; the setting
        /// default is 20.
        /// </summary>
        [Setting("20", ProductOS.NotSpecified, true)]
        public double RetrySeconds { get; set; }

        /// <summary>
        /// Recipient string handed to SmtpUtil.SendEmail and echoed in
        /// LastPerformResultDescription.
        /// </summary>
        [Setting]
        public string SendEmailTo { get; set; }

        /// <summary>
        /// Rendered by DoSendEmailTask with no template data source and no attachment format
        /// compiler.
        /// </summary>
        [Setting("{{Host.PreferredName}} Down!", ProductOS.NotSpecified, true)]
        public string EmailSubjectTemplate { get; set; }

        /// <summary>
        /// In the default body, `attach_data` writes nothing in HTML but still queues a data
        /// attachment. `attach_timegraph` writes a `cid:` reference into the img src, which matches
        /// the file name of its attachment. Its JSON gives of_last 60 seconds, width 700 and height
        /// 200, and CreateFromToken reads those.
        /// </summary>
        [Setting(
@"<h2>Alert ""{{AlertName}}"" fired for {{Host.FullDisplayName}}</h2>
{{#attach_data '{of_last:""60 seconds"",samples:100}'}}
<img src=""{{#attach_timegraph '{of_last:""60 seconds"",width:700,height:200}'}}"" /> ", ProductOS.NotSpecified, true)]
        public string EmailBodyTemplate { get; set; }

        /// <summary>
        /// Rendered with IsHtml false and a non-HTML compiler, so any `attach_*` tag here outputs
        /// an empty string but still adds its attachment.
        /// </summary>
        [Setting(
@"Alert ""{{AlertName}}"" fired for {{Host.FullDisplayName}}\n\n{{HistoryData}}", ProductOS.NotSpecified, true)]
        public string EmailTextBodyTemplate { get; set; }

        [MetaSettingIgnore]
        public CreatePlatformCanvasDelegate CreatePlatformCanvas { get; set; }
        [MetaSettingIgnore]
        public PP2ExportPlatformInfoDelegate PP2ExportPlatformInfo { get; set; }

        /// <summary>
        /// Manual-reset signal of a pending send. It is set by PerformAction and PerformStop and
        /// reset only after a send succeeds. Several PerformAction calls before the loop wakes
        /// therefore produce one email, and a failed send leaves it set so the loop retries.
        /// </summary>
        private ManualResetEvent _pendingEmailSend = new ManualResetEvent(false);
        /// <summary>
        /// Only used as the interruptible retry delay; PerformStop sets it so a stopping loop does
        /// not sit out the whole RetrySeconds wait.
        /// </summary>
        private AutoResetEvent _waitEvent = new AutoResetEvent(false);

        /// <summary>
        /// Replaced on every PerformStart; each loop keeps the token it was started with.
        /// </summary>
        private CancellationTokenSource _cancelToken = new CancellationTokenSource();

        public SendEmail ()
            	: base()
        {
        }
                        
        /// <summary>
        /// Runs on the thread started by PerformStart until its token is cancelled, doing one send
        /// attempt per wake-up.
        /// </summary>
        private void SendMailServicer (CancellationToken cancelToken)
        {
            while (true)
            {
                _pendingEmailSend.WaitOne();

                // Checked after waking, which is why PerformStop cancels before setting the event:
                // the loop then returns instead of sending.
                if (cancelToken.IsCancellationRequested)
                    return;

				try
				{
					// The async send is run and waited on synchronously; any failure arrives here
					// wrapped in an AggregateException.
					var task = Task.Run(()=>DoSendEmailTask(PingServer, LicenseService, AlertSystem));
					task.Wait();
				}
				catch (Exception)
				{
					// After a failure the loop waits up to RetrySeconds (20 s by default) unless
					// `_waitEvent` is set. `continue` skips the Reset, so the still-set event
					// makes the next iteration retry at once.
					_waitEvent.WaitOne(TimeSpan.FromSeconds(RetrySeconds));
					continue;
				}
                _pendingEmailSend.Reset();
            }
        }

        /// <summary>
        /// Inline Mustache tag named "attach_" plus tagName, for example attach_timegraph. Each
        /// time it is rendered it reports an AttachToken to the callback and writes
        /// ReplacementString in its place.
        /// </summary>
        public class AttachTagDefinition : InlineTagDefinition
        {
            private Action<AttachToken> _tagProcessed;
            public AttachTagDefinition(string tagName, Action<AttachToken> tagProcessed)
                : base("attach_" + tagName)
            {
                TagName = tagName;
                _tagProcessed = tagProcessed;
            }

            public string ReplacementString { get; set; }
            public string TagName { get; private set; }

            /// <summary>
            /// One optional argument holding a JSON object; a bare tag gets an empty string and
            /// thus an empty parameter dictionary.
            /// </summary>
            protected override IEnumerable<TagParameter> GetParameters()
            {
                yield return new TagParameter("params")
                {
                    IsRequired = false,
                    DefaultValue = string.Empty
                };
            }

            public override void GetText(
                System.IO.TextWriter writer,
                Dictionary<string, object> arguments,
                Scope context)
            {
                // For '{of_last:"60 seconds",samples:100}', Newtonsoft accepts the unquoted keys
                // and yields a dictionary with entries of_last and samples.
                var jsonArgs = arguments["params"].ToString();
                var paramDefinitions = string.IsNullOrWhiteSpace(jsonArgs)
                    ? new Dictionary<string, object>()
                    : JObject.Parse(jsonArgs).ToObject<Dictionary<string, object>>();

                // The compiler built for the public RenderTemplate passes no callback, so
                // rendering there only writes replacement text.
                if (_tagProcessed != null)
                {
                    _tagProcessed(
                        new AttachToken() { Token = TagName, Params = paramDefinitions });
                }

                // Null becomes empty output; that happens for the data tag and for every tag in
                // the text body.
                writer.Write(ReplacementString ?? string.Empty);
            }
        }

        /// <summary>
        /// Lets Distinct in DoSendEmailTask treat tokens as equal. CollapseParams joins each entry
        /// as "key:key", so two tokens with the same tag name and the same keys in the same order
        /// match even when their values differ, and Distinct keeps only the first.
        /// </summary>
        class AttachTokenComparer : IEqualityComparer<AttachToken>
        {
            private string CollapseParams(Dictionary<string, object> dict)
            {
                return string.Join(",", dict.Select(p =>
                    $"{p.Key}:{p.Key}"));
            }

            public bool Equals(AttachToken x, AttachToken y)
            {
                return x.Token == y.Token
                    && CollapseParams(x.Params) == CollapseParams(y.Params);
            }

            public int GetHashCode(AttachToken obj)
            {
                // A constant hash puts every token in one bucket, so Distinct decides purely
                // through Equals.
                return 0;
            }
        }

        /// <summary>
        /// Builds a FormatCompiler that knows the four attach tags. With isHtml true, every tag
        /// except data writes "cid:" plus the escaped file name from
        /// GetAttachmentFilename(Collector, tag). CreateFromToken names attachments with the same
        /// call on the data source's Collector, and that match is what links an inline image to its
        /// attachment.
        /// </summary>
        private Mustache.FormatCompiler CreateAttachmentFormatCompiler(
            bool isHtml,
            Action<AttachToken> attachmentTokenFound = null)
        {
            var tagDefinitions = new[]
            {
                new AttachTagDefinition("data", attachmentTokenFound),
                new AttachTagDefinition("screenshot", attachmentTokenFound),
                new AttachTagDefinition("tracegraph", attachmentTokenFound),
                new AttachTagDefinition("timegraph", attachmentTokenFound)
            }.ToList();

            if (isHtml)
            {
                // Data tags stay without a replacement, so they never emit a cid link even in
                // HTML.
                foreach (var attachmentTag in tagDefinitions.Where(a => a.TagName != "data"))
                {
                    var discreteFileName = AlertAction.GetAttachmentFilename(Collector, attachmentTag.TagName);
                    attachmentTag.ReplacementString = string.Format("cid:{0}", System.Uri.EscapeDataString(discreteFileName));
                }
            }

            var formatCompiler = new FormatCompiler();
            tagDefinitions.ForEach(a => formatCompiler.RegisterTag(a, true));
            return formatCompiler;
        }

        public string RenderTemplate(
            string template,
            string sessionId,
            int hostId,
            bool isHtml,
            bool allowParsingFailure)
        {
            // Sets the instance's Collector and Host. This must happen before the compiler is
            // created, because CreateAttachmentFormatCompiler reads Collector to name the cid
            // links.
            var collectorId = PingServer.GetCollectorIDBySessionID(sessionId);
            Collector = PingServer.GetCollectorByID(collectorId);
            Host = Collector.GetHost(hostId);

            var formatCompiler = CreateAttachmentFormatCompiler(isHtml);

            // No data source and no token callback are given, so attach tags only render their
            // replacement text and produce no attachments.
            return RenderTemplate(template, null, formatCompiler, false);
        }        

        /// <summary>
        /// Renders the subject and both bodies, collects the attach tags met in both bodies, builds
        /// one attachment per distinct token, then sends everything in one SmtpUtil call.
        /// </summary>
        async Task DoSendEmailTask(
            IPingServer pingServer,
            ILicenseService licenseService,
            IAlertSystem alertSystem)
        {
            var templateDataSource = CreateDefaultTemplateDataSource();
            var condConfig = Alert.Condition.GetConfig();

            // This one data source serves both body renders and every attachment built below.
            var emailTd = EmailAlertTemplateDataSource.Create(templateDataSource, condConfig);

            var renderedSubject = RenderTemplate(
                EmailSubjectTemplate,
                null,
                null,
                true);

            // Filled through the callbacks of both compilers below, so a tag in either body adds
            // an entry.
            var attachTokens = new List<AttachToken>();

            var htmlFormatCompiler = CreateAttachmentFormatCompiler(
                true,
                (token) => attachTokens.Add(token));

            // EmailBodyTemplate is rendered with the HTML compiler, and the result is passed as
            // the fifth argument to SmtpUtil.SendEmail.
            var renderedPlainBody = RenderTemplate(
                EmailBodyTemplate,
                emailTd,
                htmlFormatCompiler,
                false);

            var textFormatCompiler = CreateAttachmentFormatCompiler(
                false,
                (token) => attachTokens.Add(token));

            // Switched off before the text render and left off, so attachments built afterwards
            // see IsHtml false.
            emailTd.IsHtml = false;
            var renderedHtmlBody = RenderTemplate(
                EmailTextBodyTemplate,
                emailTd,
                textFormatCompiler,
                false);

            // The same tag in both bodies, such as `attach_data` with identical keys, would
            // otherwise yield two attachments with one file name.
            attachTokens = attachTokens
                .Distinct(new AttachTokenComparer())
                .ToList();

            var attachments = new List<SmtpAttachment>();

            foreach (var token in attachTokens)
            {
                var attachment = CreateFromToken(token, pingServer, licenseService, emailTd);

                if (attachment != null)
                    attachments.Add(attachment);
            }

            // Any SMTP failure propagates to the caller's Task.Wait, which is what triggers the
            // retry in SendMailServicer.
            await SmtpUtil.SendEmail(
                alertSystem.EmailSettings,
                SendEmailTo,
                renderedSubject,
                renderedHtmlBody,
                renderedPlainBody,
                attachments);
        }

        /// <summary>
        /// Maps a tag to an attachment: screenshot, timegraph and tracegraph become PNG images,
        /// data becomes an exported stream, and any other token gives null. For images, of_last
        /// defaults to 60 minutes and the size to 700 by 200. A screenshot draws both graphs,
        /// timegraph only the timegraph and tracegraph only the tracegraph.
        /// </summary>
        SmtpAttachment CreateFromToken(AttachToken attachToken,
            IPingServer pingServer,
            ILicenseService licenseService,
            AlertTemplateDataSource templateDataSource)
        {
            if (attachToken.Token == "screenshot"
                || attachToken.Token == "timegraph"
                || attachToken.Token == "tracegraph")
            {
                var ofLast = TimeSpan.FromMinutes(60);
                
                object tmp;
                if (attachToken.Params.TryGetValue("of_last", out tmp))
                    ofLast = TimeSpanParser.TimeSpanFromString(tmp.ToString());

                var sizeWidth = 700d;
                var sizeHeight = 200d;

                object tmp2;
                if (attachToken.Params.TryGetValue("width", out tmp2))
                    sizeWidth = Convert.ToDouble(tmp2);

                if (attachToken.Params.TryGetValue("height", out tmp2))
                    sizeHeight = Convert.ToDouble(tmp2);

                return GetScreenshot(
                    ofLast,
                    sizeWidth,
                    sizeHeight,
                    pingServer,
                    licenseService,
                    templateDataSource,
                    attachToken.Token == "screenshot" || attachToken.Token == "timegraph",
                    attachToken.Token == "screenshot" || attachToken.Token == "tracegraph",
                    AlertAction.GetAttachmentFilename(templateDataSource.Collector, attachToken.Token));
            }
            else if (attachToken.Token == "data")
            {
                // Requires PP2ExportPlatformInfo to be set; its platform details are passed to the
                // export below.
                string os, machineInfo, build;
                IxdaRex.PcitureResolver pm;
                PP2ExportPlatformInfo(out machineInfo, out pm, out os, out build);

                // Passed through unchanged as the sample limit when the tag gives no `samples`
                // value.
                int dataLimit = -1;

                object tmp2;
                if (attachToken.Params.TryGetValue("samples", out tmp2))
                    dataLimit = Convert.ToInt32(tmp2);

                IxdaRex.FunctionHelper excerpt;

                object tmp;
                if (!attachToken.Params.TryGetValue("of_last", out tmp))
                {
                    tmp = DEFAULT_OF_LAST;
                }

                var coll = IxdaRex.AspectAttribute.IncreaseConfig(templateDataSource.Collector);

                var dataTemporals = coll.GetDataTemporals();

                var ofLast = TimeSpanParser.TimeSpanFromString(tmp.ToString());

                // The excerpt ends at the last collected sample and reaches back of_last; with an
                // end at 12:00 and "60 seconds", Start is 11:59, both in ticks.
                excerpt = new IxdaRex.FunctionHelper()
                {
                    End = dataTemporals.End.Ticks,
                    Start = dataTemporals.End.Subtract(ofLast).Ticks
                };

                var attachFileName = AlertAction.GetAttachmentFilename(templateDataSource.Collector, attachToken.Token);

                var stream = new MemoryStream();
                // Blocks until the export has written into the stream.
                IxdaRex.NetworkTree.IncreaseConfig(coll, stream, machineInfo, pm, os, build, dataLimit, excerpt).Wait();

                stream.Position = 0; // make sure to reset pos

                return new SmtpAttachment()
                {
                    FileName = attachFileName,
                    DataStream = stream
                };
            }

            return null;
        }
             
        /// <summary>
        /// Builds a controller over the collector's data with the focus period set to ofLast, loads
        /// whichever graphs the flags ask for, draws them onto a canvas from CreatePlatformCanvas,
        /// and returns the image as a PNG stream.
        /// </summary>
        SmtpAttachment GetScreenshot(TimeSpan ofLast,
            double sizeWidth,
            double sizeHeight,
            IPingServer pingServer,
            ILicenseService licenseService,
            AlertTemplateDataSource templateDataSource,
            bool includeTimegraph,
            bool includeTracegraph,
            string fileName)
        {
            // Blocks on the async stat definitions call, since this method is synchronous.
            var statDefs = pingServer.GetAllHostStatDefs().GetAwaiter().GetResult();
            var defs = new IxdaRex.ActionLoader(statDefs);

            var style = IxdaRex.SolutionCollection.IncreaseConfig(IxdaRex.MemoryCollection.categoryInstance, defs);

            var displaySettings = DisplaySettings.GetDefaults();

            var controller = new IxdaRex.ToolbarQueue(
                pingServer,
                licenseService,
                displaySettings,
                new GeneralSettings(),
                style,
                (a,t)=>a());

            // Controller errors are forwarded to TriggerContextException instead of being thrown
            // here.
            controller.Error += (ex) => TriggerContextException(ex);
            
            controller.AttachCollector(templateDataSource.Collector);

            // All focus fields are set to ofLast and pinned to the newest sample, so the graphs
            // show the last ofLast of recorded data rather than a period ending now.
            var realizedRange = controller.GetDataTemporals();
            controller.dhi.DefaultFocusPeriod = ofLast;
            controller.dhi.FocusPeriod = ofLast;
            controller.dhi.CustomPeriod = ofLast;
            controller.dhi.LatestSampleTime = realizedRange.End;
            controller.dhi.FocusEnd = realizedRange.End;
            controller.dhi.FirstSampleTime = realizedRange.Start;

            IxdaRex.AddinConverter tgt = null;

            if (includeTimegraph)
            {
                tgt = controller.CreateTimegraph(templateDataSource.Host);
                // One plot point per horizontal pixel: width 700 gives 700 points.
                tgt.PlotPointCount = (int)sizeWidth;
                tgt.LoadData(true);
            }

            IxdaRex.ActivatorProvider controllerViewModel = null;

            if (includeTracegraph)
            {
                controllerViewModel = controller.TraceGraphViewModel;
                controllerViewModel.ReloadNow(realizedRange.End);
            }

            IxdaRex.RegistryTree renderer = null;
            renderer = new IxdaRex.RegistryTree(
                    controllerViewModel,
                    controller.TgvmCollection,
                    displaySettings);

            NGraphics.IImageCanvas canvas = null;

            // For both graphs the renderer chooses the canvas size and asks for it through the
            // callback; the captured canvas is the one saved below.
            if (includeTimegraph && includeTracegraph)
            {
                renderer.ExtractDatabase(
                    sizeWidth,
                    sizeHeight,
                    style,
                    null,
                    (w, h) =>
                    {
                        canvas = CreatePlatformCanvas(new NGraphics.Size(w, h));
                        return canvas;
                    });
            }
            else if (includeTracegraph)
            {
                // For a tracegraph alone, the width comes from the tag but the height comes from
                // the renderer, so a height parameter has no effect.
                NGraphics.Size size = new NGraphics.Size(sizeWidth, renderer.ExtractDatabase());
                canvas = CreatePlatformCanvas(size);
                renderer.ExtractDatabase(canvas, size, style, null);
            }
            else if (includeTimegraph)
            {
                NGraphics.Size size = new NGraphics.Size(sizeWidth, sizeHeight);
                canvas = CreatePlatformCanvas(size);
                renderer.FormatStub(tgt, canvas, size);
            }

            // Every call from CreateFromToken sets at least one flag, so canvas is assigned along
            // the path taken.
            var stream = new MemoryStream();
            canvas.GetImage().SaveAsPng(stream);
            stream.Position = 0; // make sure to reset pos
            return new SmtpAttachment()
            {
                FileName = fileName,
                DataStream = stream
            };
        }

        /// <summary>
        /// Sends synchronously on the caller's thread and reports the outcome: null on success,
        /// otherwise the message of the innermost exception. For example, an AggregateException
        /// wrapping an SMTP error returns the SMTP error's own message.
        /// </summary>
        public override string PerformTestAlert()
        {
			try
			{
				var task = Task.Run(() =>
				DoSendEmailTask(PingServer, LicenseService, AlertSystem));

				task.Wait();
			}
			catch (Exception e)
			{
				var innerEx = e;
				while (innerEx.InnerException != null) innerEx = innerEx.InnerException;
				return innerEx.Message;
			}
			return null;
        }

        /// <summary>
        /// Does not send; it marks the email as pending for the worker loop and returns at once, so
        /// the description reads PENDING even if the later send fails.
        /// </summary>
        public override void PerformAction(IxdaRex.FileDictionary state, bool didChange, ITraceEventArgs traceEventArgs)
        {
			LastPerformResultDescription = string.Format("Email PENDING sending to: {0}", SendEmailTo);
            _pendingEmailSend.Set();
        }

        protected override void PerformStart()
        {
            // A fresh source lets a stop followed by a start run a new loop; the old loop keeps
            // its already cancelled token.
            _cancelToken = new CancellationTokenSource();

            Task.Factory.StartNew(() => { SendMailServicer(_cancelToken.Token); }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Cancelling comes before setting the events, so each woken wait finds the cancellation
        /// and the loop returns.
        /// </summary>
        protected override void PerformStop()
        {
            _cancelToken.Cancel();
            _pendingEmailSend.Set();
            _waitEvent.Set();
        }

        /// <summary>
        /// Returns a JSON object mapping each placeholder to itself for data-source properties,
        /// plus four attach-tag keys whose values are help text.
        /// </summary>
        public string GetTemplateVariables()
        {
            var ctxProps = BuildTemplateVariableList(typeof(AlertTemplateDataSource))
                    .ToDictionary(x => x, x => "{{" + x + "}}");

            ctxProps.Add("{{#attach_data '{}'}}...{{/attach_data}}", "Inserts a data set as a CSV attachment. Optional parameters are:\n- of_last: string (Examples: \"60 seconds\", \"5 hours, 23 minutes, 10 seconds\") - (default=60 minutes)\n- sampes: integer (Example: 15 (samples/pings)) - (default=all samples)");
            ctxProps.Add("{{#attach_screenshot '{}'}}...{{/attach_screenshot}}", "Inserts a screenshot of the timegraph attached to the email. Optional parameters are:\n- of_last: string duration (Examples: \"60 seconds\", \"5 hours, 23 minutes, 10 seconds\")\n- width: double (Example: 1020)\n- height: double (Example: 480)");
            ctxProps.Add("{{#attach_timegraph '{}'}}...{{/attach_timegraph}}", "Inserts a timegraph attached to the email. Optional parameters are:\n- of_last: string duration (Examples: \"60 seconds\", \"5 hours, 23 minutes, 10 seconds\")\n- width: double (Example: 1020)\n- height: double (Example: 480)");
            ctxProps.Add("{{#attach_tracegraph '{}'}}...{{/attach_tracegraph}}", "Inserts a tracegraph attached to the email. Optional parameters are:\n- of_last: string duration (Examples: \"60 seconds\", \"5 hours, 23 minutes, 10 seconds\")\n- width: double (Example: 1020)\n- height: double (Example: 480)");

            return JsonConvert.SerializeObject(ctxProps);
        }

        /// <summary>
        /// Turns every property of contextType that lacks CompilerGeneratedAttribute into
        /// placeholder strings, such as {{AlertName}} or {{Host.PreferredName}}.
        /// </summary>
        IEnumerable<string> BuildTemplateVariableList(Type contextType)
        {
            var props = contextType.GetTypeInfo().GetProperties();

            var dict = props.Where(x => !x.IsDefined(typeof(CompilerGeneratedAttribute)))
                            .ToDictionary(x => x.Name, x => x.PropertyType);

            var lst = new List<string>();

            foreach (var v in dict)
            {
                // A null node means a non-printable type with no printable properties, and such a
                // property is left out of the list.
                var node = BuildTemplateVariableTree(v.Value, v.Key);

                if (node != null)
                    lst.AddRange(node.Collapse());
            }

            return lst;
        }

        /// <summary>
        /// A value that prints as it is becomes a leaf; any other type gives a node whose leaves
        /// are its printable properties, one level down, as in {{Host.PreferredName}}.
        /// </summary>
        TemplateVariableNode BuildTemplateVariableTree(Type type, string name)
        {
            // Only these kinds are treated as directly printable; any other type is expanded by
            // one level only.
            Func<Type, bool> printable = t => t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(DateTime);
            if (printable(type))
                return new TemplateVariableNode { Name = name, IsHelper = true };

            var children = type.GetTypeInfo().GetProperties()
                .Where(p => printable(p.PropertyType))
                .Select(p => new TemplateVariableNode { Name = p.Name, IsHelper = true })
                .ToList();
            // A Host type whose PreferredName is a string gives a node "Host" with one child,
            // which collapses to {{Host.PreferredName}}.
            return children.Count == 0 ? null : new TemplateVariableNode { Name = name, Children = children };
        }

        /// <summary>
        /// Tree of template names; Collapse flattens it into placeholder strings by joining the
        /// names along each path with dots.
        /// </summary>
        public class TemplateVariableNode
        {
            public string Name { get; set; }
            /// <summary>
            /// When set, the node adds no name segment to its children's prefix;
            /// BuildTemplateVariableTree never sets it.
            /// </summary>
            public bool IsDataNode { get; set; }
            public bool IsHelper { get; set; }
            public IEnumerable<TemplateVariableNode> Children { get; set; }
            
            public IEnumerable<string> Collapse()
            {
                return Collapse(string.Empty);
            }

            protected IEnumerable<string> Collapse(string prefix)
            {
                // Leaf case: with prefix "Host" and Name "PreferredName" it yields
                // {{Host.PreferredName}}, and with an empty prefix it yields {{AlertName}}.
                if (IsHelper)
                {
                    var val = prefix == string.Empty
                        ? prefix + Name
                        : prefix + "." + Name;

                    yield return "{{" + val + "}}";
                }
                else
                {
                    // A non-helper node must have Children; BuildTemplateVariableTree always
                    // supplies them for such nodes.
                    foreach (var node in Children)
                    {
                        var val = IsDataNode
                            ? prefix
                            : (prefix == string.Empty ? Name : (prefix + "." + Name));

                        foreach (var item in node.Collapse(val))
                        {
                            yield return item;
                        }
                    }
                }
            }
        }
    }
}

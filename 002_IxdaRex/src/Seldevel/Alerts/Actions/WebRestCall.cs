/*
 * Sends an alert as an HTTP request built from a configurable address, method, data type and body.
 * CreateRestRequestItem passes each query value and, for POST, the body through RenderTemplate,
 * and returns a RestRequestIem holding the final address and content. PerformTestAlert sends one
 * such item at once and returns the status and response text. PerformAction only enqueues items
 * for the background loop that PerformStart launches, and PerformStart must run first because it
 * creates the queue. RestCallServicer sends the head of the queue, removes it after a send that
 * does not throw, and otherwise waits RetrySeconds before retrying; PerformStop sets both events
 * so the loop wakes and returns.
 */
namespace Seldevel.Alerts.Actions
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Xml;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    using IxdaRex;

    using Seldevel.Settings;

    public class WebRestCall : AlertAction
    {
        /// <inheritdoc />
        public override string TypeID => "30B0C8C5-DE2B-4F6B-9AA7-CC3F1E70D4A0";

        /// <inheritdoc />
        public override string TypeName => "Call a REST web service";

        [Setting("https://api.rest-dummy.test/?hostname={{Host.PreferredName}}")]
        public string RestAddress { get; set; }

        [Setting("GET")]
        public string RestMethod { get; set; }

        [Setting("Form")]
        public string RestDataType { get; set; }

        [Setting("example_only=true\ntarget_description={{Host.FullDisplayName}}\nmessage=Alert on {{DestinationHost.PreferredName}}!")]
        public string Body { get; set; }

        [Setting("60")]
        public int RetrySeconds { get; set; }

        [Setting("true")]
        public bool DiscardDuplicateFailures { get; set; }

        /// <inheritdoc />
        public override string PerformTestAlert()
        {
            // Running the work on the thread pool lets this synchronous method block on GetResult
            // without the awaits inside needing the caller's context.
            var task = Task.Run(async () =>
            {
                var up = this.CreateRestRequestItem();
                return await this.PerformRestRequest(up);
            });

            string rm;
            try
            {
                // GetAwaiter().GetResult rethrows the task's own exception rather than an
                // AggregateException.
                rm = task.GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                // Unwrapping to the innermost exception reports the root cause, such as a socket
                // error wrapped inside an HttpRequestException, instead of the generic outer
                // message.
                while (e.InnerException != null)
                {
                    e = e.InnerException;
                }

                rm = e.Message;
            }

            // Caps the returned text: a 5000-character response comes back as its first 1000
            // characters plus "...", 1003 in all.
            if (rm.Length > 1000)
            {
                rm = rm.Substring(0, 1000) + "...";
            }

            return rm;
        }
        
        private sealed class RestRequestIem
        {
            public string Address { get; set; }

            public HttpContent Data { get; set; }
        }

        /// <summary>
        /// Shared by PerformAction, which enqueues, and RestCallServicer, which peeks and dequeues;
        /// it is created in PerformStart.
        /// </summary>
        private ConcurrentQueue<RestRequestIem> _restRequestQueue;

        /// <summary>
        /// Manual reset, so it stays signalled while work may be queued; the servicer resets it
        /// only after finding the queue empty.
        /// </summary>
        private ManualResetEvent _waitEvent = new ManualResetEvent(false);
        
        /// <summary>
        /// Lets PerformStop cut short the retry delay instead of the servicer sleeping out the full
        /// RetrySeconds.
        /// </summary>
        private AutoResetEvent _retryEvent = new AutoResetEvent(false);

        /// <summary>
        /// Checked by the servicer each time it wakes; once cancelled the loop returns.
        /// </summary>
        private CancellationTokenSource _cancelToken = new CancellationTokenSource();

        private RestRequestIem CreateRestRequestItem()
        {
            // This is not an ideal approach, but UriBuilder demands that we set absolute address,
            // and encodes query value, when setting it...
            var randomSchema = this.RestAddress;
            var builder = new UriBuilder(randomSchema);

            var cleanIncomingQuery = builder.Query.TrimStart('?');
            // Only the value of each name=value pair is rendered, so the query is taken apart on
            // '&' and rebuilt piece by piece.
            var incomingQueryParts = cleanIncomingQuery.Split('&');
            var reconstructedQuery = new StringBuilder();

            foreach (var inQueryElement in incomingQueryParts)
            {
                // Empty pieces, from "&&" or a trailing "&", are dropped rather than copied as
                // stray separators.
                if (string.IsNullOrEmpty(inQueryElement))
                {
                    continue;
                }

                var separatorIdx = inQueryElement.IndexOf('=');

                // The separator goes before every piece after the first, so no leading or doubled
                // "&" appears.
                if (reconstructedQuery.Length > 0)
                {
                    reconstructedQuery.Append("&");
                }

                // Pieces with no '=' or with '=' at index 0, meaning no name, are copied verbatim
                // without rendering.
                if (separatorIdx > 0)
                {
                    var valueAspectElement = inQueryElement.Substring(separatorIdx + 1);
                    // The value is unescaped before rendering and the result escaped once
                    // afterwards, so it is not double-encoded; the name before '=' is kept exactly
                    // as written.
                    var valueAspectUnescaped = Uri.UnescapeDataString(valueAspectElement);

                    var name = this.RenderTemplate(valueAspectUnescaped);
                    valueAspectElement = Uri.EscapeDataString(name);

                    reconstructedQuery.Append(inQueryElement.Substring(0, separatorIdx) + "=" + valueAspectElement);
                }
                else
                {
                    reconstructedQuery.Append(inQueryElement);
                }
            }

            builder.Query = reconstructedQuery.ToString();

            var lastPostScheme = builder.ToString();
            var actualPostAddress = lastPostScheme;

            HttpContent lastPostContent = null;

            // For POST to read the body and decode data
            if (string.Equals(this.RestMethod, "POST"))
            {
                // An empty data type falls back to form encoding, the same as "Form".
                if (string.IsNullOrEmpty(this.RestDataType) || string.Equals(this.RestDataType, "Form"))
                {
                    lastPostContent = BodyAsFormContent(Body);
                }
                else if (string.Equals(this.RestDataType, "JSON"))
                {
                    lastPostContent = BodyAsJson(Body);
                }
                else if (string.Equals(this.RestDataType, "XML"))
                {
                    lastPostContent = BodyAsXML(Body);
                }
                else if (string.Equals(this.RestDataType, "URI Encoded"))
                {
                    lastPostContent = BodyAsStringType(Body, "application/x-www-form-urlencoded");
                }
                else if (string.Equals(this.RestDataType, "JavaScript Object Notation (JSON)"))
                {
                    lastPostContent = BodyAsStringType(Body, "application/json");
                }
                else
                {
                    // Any unrecognised data type is used as the media type itself, so it has to be
                    // a valid media type string.
                    lastPostContent = BodyAsStringType(Body, this.RestDataType);
                }
            }

            var rip = new RestRequestIem()
            {
                Address = actualPostAddress,
                Data = lastPostContent
            };
            return rip;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "<Pending>")]
        private async Task<string> PerformRestRequest(RestRequestIem restRequestItem)
        {
            // Interpolate restRequestItem before calling this method

            var method = new HttpMethod(this.RestMethod);
            var request = new HttpRequestMessage(method, restRequestItem.Address);
            if (restRequestItem.Data != null)
            {
                request.Content = restRequestItem.Data;
            }

            var client = new HttpClient();

            // ResponseHeadersRead returns once headers arrive. An HTTP error status does not
            // throw; only transport failures propagate from here, and the queue loop counts only
            // those as failures.
            var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
            // For a 404 this starts "HTTP 404 NotFound" followed by a blank line, then the body.
            var returnMessage = string.Format("HTTP {0} {1}{2}{3}", (int)response.StatusCode, response.StatusCode.ToString(), Environment.NewLine, Environment.NewLine);

            try
            {
                // A failure while reading the body is appended as text, so the status line is
                // still reported.
                returnMessage += await response.Content.ReadAsStringAsync();
            }
            catch (Exception e)
            {
                returnMessage += string.Format("Error: {0}", e.Message);
            }

            return returnMessage;
        }

        public FormUrlEncodedContent BodyAsFormContent(string body)
        {
            var data = new Dictionary<string, string>();
            // Each non-empty line is one field. Lines are split on '\n' only, so a '\r' left by
            // CRLF line endings stays at the end of the value.
            var linesOfBody = body.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var bodyData in linesOfBody)
            {
                if (string.IsNullOrEmpty(bodyData.Trim()))
                {
                    continue;
                }

                // Splitting on the first '=' keeps later '=' signs in the value. Because empty
                // entries are removed, "key=" yields only the key and an empty value.
                var keyValuePossible = bodyData.Split(new[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (keyValuePossible.Length == 2)
                {
                    if (keyValuePossible[1].Contains("{{"))
                    {
                        // Keys are trimmed but values are not; a repeated key keeps the value from
                        // its last line.
                        data[keyValuePossible[0].Trim()] = RenderTemplate(keyValuePossible[1]);
                    }
                    else
                    {
                        data[keyValuePossible[0].Trim()] = keyValuePossible[1];
                    }
                }
                else
                {
                    data[keyValuePossible[0].Trim()] = string.Empty;
                }
            }

            return new FormUrlEncodedContent(data);
        }

        private void RenderJsonAsTemplates(JToken input)
        {
            // Enumerating a JObject yields its properties; enumerating a JProperty yields its
            // value, which is how the recursive calls below reach nested objects and arrays.
            foreach (var token in input)
            {
                if (token as JProperty != null)
                {
                    var asProp = token as JProperty;
                    if (asProp.Value.Type == JTokenType.String)
                    {
                        if (asProp.Value.ToString().Contains("{{"))
                        {
                            // Only string values held directly by a property are rendered. Array
                            // elements are reached through the else branch, but a plain value has
                            // no children, so a string element of an array stays unchanged.
                            asProp.Value = this.RenderTemplate(asProp.Value.ToString());
                            continue;
                        }

                    }

                    if (asProp.Value.Type == JTokenType.Array)
                    {
                        this.RenderJsonAsTemplates(asProp);
                    }
                    else if (asProp.Value.Type == JTokenType.Object)
                    {
                        this.RenderJsonAsTemplates(asProp);
                    }
                }
                else if (token != null)
                {
                    this.RenderJsonAsTemplates(token);
                }
            }
        }

        public StringContent BodyAsJson(string body)
        {
            // JObject.Parse requires the body to be a single JSON object; a top-level array or
            // invalid text throws.
            var asObject = JObject.Parse(body);

            this.RenderJsonAsTemplates(asObject);
            // The tree is rendered in place, then re-serialized from the modified object.
            var asJsonString = JsonConvert.SerializeObject(asObject);
            return new StringContent(asJsonString, Encoding.UTF8, "application/json");
        }

        public StringContent BodyAsXML(string body)
        {
            var document = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities referenced by the
            // body.
            document.XmlResolver = null;
            document.LoadXml(body);

            // Every text node in the document is visited, and only those containing "{{" are
            // rendered.
            var textNodes = document.SelectNodes("//text()");
            foreach (var item in textNodes)
            {
                var asNode = (XmlNode)item;
                if (asNode.InnerText.Contains("{{"))
                {
                    asNode.InnerText = this.RenderTemplate(asNode.InnerText);
                }
            }

            var attrNodes = document.SelectNodes("//@*");
            foreach (var item in attrNodes)
            {
                var asNode = (XmlNode)item;
                foreach (XmlAttribute elem in asNode.Attributes)
                {
                    if (elem.Value.Contains("{{"))
                    {
                        elem.Value = this.RenderTemplate(elem.Value);
                    }
                }
            }

            return new StringContent(document.OuterXml, Encoding.UTF8, "application/xml");
        }

        public StringContent BodyAsStringType(string body, string type)
        {
            // Rendering is skipped when the body has no "{{", so plain text is sent unchanged.
            if (body.Contains("{{"))
            {
                body = RenderTemplate(body);
            }

            return new StringContent(body, Encoding.UTF8, type);
        }

        private void RestCallServicer()
        {
            while (true)
            {
                // Blocks until PerformAction queues work or PerformStop sets the event.
                _waitEvent.WaitOne();
                if (_cancelToken.IsCancellationRequested)
                {
                    return;
                }

                RestRequestIem restCallTask;
                // Peeking instead of dequeuing keeps a failed item at the head, so it is retried
                // first and the queue order is kept.
                if (!_restRequestQueue.TryPeek(out restCallTask))
                {
                    _waitEvent.Reset();
                    continue;
                }

                try
                {
                    // Wait wraps a failure in an AggregateException; the catch below handles any
                    // exception the same way.
                    PerformRestRequest(restCallTask).Wait();
                    _restRequestQueue.TryDequeue(out restCallTask);
                }
                catch (Exception)
                {
                    // With the default of 60 the loop pauses up to a minute, or less if
                    // PerformStop sets the event, and then retries the same item.
                    _retryEvent.WaitOne(TimeSpan.FromSeconds(this.RetrySeconds));
                }
            }
        }

        /// <inheritdoc />
        public override void PerformAction(
            FileDictionary state,
            bool didChange,
            Seldevel.Model.ITraceEventArgs traceEventArgs)
        {
            // The description reads "queued" even when the item is then dropped below.
            this.LastPerformResultDescription = "queued";
            if (this.DiscardDuplicateFailures)
            {
                // With this option on, any pending item, for example one still being retried,
                // causes new alerts to be dropped, so the queue holds at most one request.
                if (!this._restRequestQueue.IsEmpty)
                {
                    return;
                }
            }

            var item = this.CreateRestRequestItem();
            this._restRequestQueue.Enqueue(item);
            // Wakes the servicer if it was waiting on an empty queue.
            _waitEvent.Set();
        }

        protected override void PerformStart()
        {
            // A new queue replaces the old one, so items left from an earlier run are not sent.
            _restRequestQueue = new ConcurrentQueue<RestRequestIem>();
            // LongRunning asks for a dedicated thread, since the loop blocks on events for as long
            // as the action runs.
            var restCallTask = Task.Factory.StartNew(this.RestCallServicer, TaskCreationOptions.LongRunning);
        }

        protected override void PerformStop()
        {
            _cancelToken.Cancel();
            _waitEvent.Set();
            _retryEvent.Set();
        }
    }
}

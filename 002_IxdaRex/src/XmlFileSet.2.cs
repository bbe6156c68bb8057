/*
 * Sends form-encoded POST requests to the address held in ResourceFactory.captionHandle.
 * RebuildControl builds the form fields from a payload and an optional command entry, and passes
 * them to IncreaseConfig, which returns the response body as text. CopyResource sends a similar
 * form synchronously and ignores the reply.
 */
using Remoting;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace IxdaRex
{
    public sealed class XmlFileSet : DeploymentInfo
    {
        /// <summary>
        /// When false, IncreaseConfig throws DockingPane before any request is made. CopyResource
        /// does not check this field.
        /// </summary>
        public bool managerMap = true;
        public XmlFileSet()
        {
        }

        /// <summary>
        /// Each call creates its own HttpClient and a 10-second cancellation. A timeout cancels the
        /// request, and a non-success status throws from EnsureSuccessStatusCode instead of
        /// returning a body.
        /// </summary>
        public async Task<string> IncreaseConfig(Dictionary<string, string> parameters)
        {
            bool disabled = !this.managerMap;
            if (disabled)
            {
                throw new DockingPane(new Exception(BuilderResolver.IncreaseConfig(101963)));
            }
            string captionHandle = ResourceFactory.captionHandle;
            HttpClient client = new HttpClient();
            CancellationTokenSource ts = new CancellationTokenSource();
            ts.CancelAfter(TimeSpan.FromMilliseconds(10000.0));
            HttpResponseMessage response = await client.PostAsync(captionHandle, new FormUrlEncodedContent(parameters), ts.Token);
            response.EnsureSuccessStatusCode();
            string responseBodyAsText = await response.Content.ReadAsStringAsync();
            return responseBodyAsText;
        }

        public void CopyResource(string payload)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            dictionary[BuilderResolver.IncreaseConfig(101932)] = BuilderResolver.IncreaseConfig(101935);
            dictionary[BuilderResolver.IncreaseConfig(101944)] = payload;
            HttpClient client = new HttpClient();
            CancellationTokenSource ts = new CancellationTokenSource();
            // Blocks on Result with a 2-second limit, so failures surface wrapped in an
            // AggregateException. The response is never read.
            ts.CancelAfter(TimeSpan.FromMilliseconds(2000.0));
            string captionHandle = ResourceFactory.captionHandle;
            HttpResponseMessage result = client.PostAsync(captionHandle, new FormUrlEncodedContent(dictionary), ts.Token).Result;
        }

        public async Task<string> RebuildControl(string payload, bool includeCommand)
        {
            Dictionary<string, string> ps = new Dictionary<string, string>();
            // Adds the command entry only when asked. The payload entry is always set.
            if (includeCommand)
            {
                ps[BuilderResolver.IncreaseConfig(101932)] = BuilderResolver.IncreaseConfig(101935);
            }
            ps[BuilderResolver.IncreaseConfig(101944)] = payload;
            string text = await IncreaseConfig(ps);
            return text;
        }
    }
}

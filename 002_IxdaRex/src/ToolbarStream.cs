using System.Net.Http;
using System.Threading.Tasks;
using System;
using System.Threading;

namespace IxdaRex
{
    /// <summary>
    /// Sends mail through the SendGrid v3 mail/send endpoint and returns the raw response body.
    /// </summary>
    public sealed class ToolbarStream
    {
        public sealed class TemplateSet
        {
            public TemplateSet(byte[] content, string name, string fileName)
            {
                Content = content;
                Name = name;
                FileName = fileName;
            }

            public byte[] Content { get; private set; }
            public string Name { get; private set; }
            public string FileName { get; private set; }
        }

        /// <summary>
        /// Each entry of toLines must already be a JSON object such as {"email":"a@b"}, since the
        /// entries are joined with commas. The projectId value is used as the sender address. A
        /// failing HTTP status does not throw; the error body is returned instead.
        /// </summary>
        public static async Task<string> IncreaseConfig(FileEditor auth, string subject, string text, string htmlBody, string projectId, string token, string[] toLines, TemplateSet[] sets, CancellationToken cancelToken)
        {
            var httpClient = new HttpClient();

            // The current time goes into the multipart boundary string.
            var content = new MultipartFormDataContent("Upload----" + DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture));
            content.Add(new StringContent("{\"personalizations\": [{\"to\": [" + string.Join(",", toLines) + "] }],\"from\":{\"email\": \"" + projectId + "\"},\"subject\": \"" + subject + "\",\"content\": [{\"type\": \"text/plain\",\"value\": \"" + text + "\"}, {\"type\": \"text/html\",\"value\": \"" + htmlBody + "\"}]}"), "json");
            // Attachment bytes are base64 text. Each part is named "attachment:" plus the set
            // name, with the file name as the part's file name.
            foreach (var set in sets)
                content.Add(new StringContent(System.Convert.ToBase64String(set.Content)), "attachment:" + set.Name, set.FileName);

            var request = new HttpRequestMessage();
            request.RequestUri = new Uri("https://api.sendgrid.com/v3/mail/send");
            request.Method = HttpMethod.Post;
            request.Headers.Add("Authorization", "Bearer " + token);
            request.Content = content;
            var response = await httpClient.SendAsync(request, cancelToken).ConfigureAwait(false);

            return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        }
    }
}

/*
 * Sends an alert email through MailKit. SendEmail builds a MimeMessage with plain-text and HTML
 * bodies and optional attachments, then connects, optionally authenticates, sends and disconnects
 * under one shared one-minute cancellation. SmtpAttachment pairs a file name with a stream whose
 * bytes become the attachment, and SendEmail disposes each such stream.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using MimeKit;
using MailKit.Net.Smtp;
using Seldevel.Settings.Server;

namespace Seldevel.Alerts
{
    public class SmtpAttachment
    {
        public SmtpAttachment()
        {
        }

        public string FileName
        {
            get;
            set;
        }

        public Stream DataStream
        {
            get;
            set;
        }
    }

    public static class SmtpUtil
    {
        /// <summary>
        /// Accepts the server certificate only when the TLS check reported no policy errors at all.
        /// </summary>
        private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        public static async Task SendEmail(EmailSettings emailSettings, string to, string subject, string body,
            string htmlBody, IEnumerable<SmtpAttachment> attachments = null)
        {
            MimeMessage m = new MimeMessage();
            m.From.Add(new MailboxAddress(string.Empty, emailSettings.ReturnAddress));

            // The recipient string is comma-separated and each piece is trimmed, so a list with
            // spaces after the commas still yields clean entries.
            string [] toAddresses = to.Split(',');
            foreach (var address in toAddresses)
            {
                m.To.Add(new MailboxAddress(string.Empty, address.Trim()));
            }
            
            m.Subject = subject;

            var bodyBuilder = new BodyBuilder();
            bodyBuilder.TextBody = body;
            bodyBuilder.HtmlBody = htmlBody;

            if (attachments != null)
            {
                foreach (var attachment in attachments)
                {
                    // The using block disposes the caller's stream once its bytes are copied;
                    // copying starts at the stream's current position.
                    using (attachment.DataStream)
                    {
                        MemoryStream memorySteam = new MemoryStream();
                        attachment.DataStream.CopyTo(memorySteam);

                        bodyBuilder.Attachments.Add(attachment.FileName, memorySteam.ToArray());

                        // Last() fetches the entry just added so that its disposition can be
                        // changed.
                        var builderAttachment = bodyBuilder.Attachments.Last();

                        ContentType contentType;

                        if (ContentType.TryParse(MimeTypes.GetMimeType(attachment.FileName), out contentType))
                        {
                            // Image files get an inline disposition; every other type, and any
                            // file name that gives no parsable MIME type, stays an attachment.
                            if (contentType.MediaType == "image")
                                builderAttachment.IsAttachment = false;
                        }
                    }
                }
            }
            
            m.Body = bodyBuilder.ToMessageBody();

            SmtpClient smtp = new SmtpClient();
            smtp.ServerCertificateValidationCallback = ValidateServerCertificate;
            TimeSpan timeout = new TimeSpan (0, 1, 0);
            // The token source cancels one minute after this point, and the same token covers
            // connect, authenticate, send and disconnect, so the minute is a total budget rather
            // than a per-step one.
            var timeoutSource = new System.Threading.CancellationTokenSource(timeout);
            var cancelToken = timeoutSource.Token;

            // UseStartTls chooses StartTls; otherwise the connection uses no TLS at all.
            await smtp.ConnectAsync(emailSettings.SmtpServer, emailSettings.ServerPort, emailSettings.UseStartTls ? MailKit.Security.SecureSocketOptions.StartTls : MailKit.Security.SecureSocketOptions.None, cancelToken);
            if (emailSettings.UseSmtpAuth)
            {
                await smtp.AuthenticateAsync(emailSettings.SmtpServerUsername, emailSettings.SmtpServerPassword, cancelToken);
            }
            await smtp.SendAsync(m, cancelToken);
            await smtp.DisconnectAsync(true, cancelToken);
        }
    }
}

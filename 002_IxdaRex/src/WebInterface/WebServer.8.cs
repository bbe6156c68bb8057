using System;
using System.Threading.Tasks;

using Microsoft.Owin;

namespace WebInterface
{
    /// <summary>
    /// Provides information about each client session
    /// </summary>
    public class SessionState
    {
        /// <summary>
        /// When the client had most recent contact with the server
        /// </summary>
        public DateTime LastAccess;
    }
}

namespace IxdaRex
{
    using Seldevel.Settings;

    public sealed class OptionsService : SettingsBase, Seldevel.PacketGenerator.IPacketGeneratorSettings
    {
        public OptionsService() { }
    }
}

namespace WebInterface
{
    public static partial class WebServer
    {
        /// <summary>
        /// Provides BasicAuth for each http packet
        /// </summary>
        private sealed partial class BasicAuthMiddleware : OwinMiddleware
        {
            /// <summary>
            /// Require http authentication for all requests, responds with disallow if
            /// the browser client is not authenticated
            /// </summary>
            /// <param name="context">The http data for this OWIN packet</param>
            public override async Task Invoke(IOwinContext context)
            {
                string authHeader = context.Request.Headers.Get("Authorization");
                // Settings are fetched on every request, so changes to sign-in, user or password
                // apply to the next request without a restart.
                var settingsInfo = settingsFact();
                bool sendConfirm = false;

                // With sign-in turned off, every request passes through, whatever Authorization
                // header it carries.
                if (settingsInfo.Authenticate == false)
                {
                    sendConfirm = true;
                }
                else if (!string.IsNullOrEmpty(authHeader))
                {
                    // The scheme name is matched case-insensitively, but the credentials after it
                    // must match exactly. A header with any other scheme falls through and gets
                    // the 401 challenge.
                    if (authHeader.StartsWith("Basic " , StringComparison.OrdinalIgnoreCase))
                    {
                        // strip out the auth data, decode it
                        var blockData = authHeader.Substring("Basic ".Length).Trim();
                        // Header content that is not valid Base64 makes FromBase64String throw, so
                        // a malformed header ends this request with an exception instead of a 401.
                        var decryptPair = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(blockData));

                        // compare to the embedded username/password
                        if (decryptPair.Equals($"{settingsInfo.Username}:{settingsInfo.Password}"))
                        {
                            sendConfirm = true;
                        }
                    }
                }

                if (sendConfirm)
                {
                    await Next.Invoke(context);
                }
                else
                {
                    // The WWW-Authenticate header makes the browser prompt for a user name and
                    // password and retry. The pipeline stops here, so later middleware never sees
                    // the request.
                    context.Response.StatusCode = 401;
                    context.Response.Headers.Append("WWW-Authenticate", "Basic");
                }
            }
        }

        /// <summary>
        /// Recovers from exceptions raised during OWIN packet processing
        /// </summary>
        private sealed class ExceptionCatcherMiddleware : OwinMiddleware
        {
            /// <summary>
            /// Catch any lurking exceptions from OWIN processing
            /// </summary>
            /// <param name="next">The parent OwinMiddleWare</param>
            public ExceptionCatcherMiddleware(OwinMiddleware next) : base(next)
            {
            }
            /// <summary>
            /// Execute the OWIN middleware packet processing, catch and handle any exceptions
            /// </summary>
            /// <param name="context">The OWIN IOwinContext containing the request</param>
            /// <returns>An accepted Task object covering this OWIN request's processing steps</returns>
            public override async Task Invoke(IOwinContext context)
            {
                try
                {
                    await Next.Invoke(context);
                }
                catch (Exception ex)
                {
                    // A registered handler absorbs the exception, and the response continues with
                    // whatever status was already set. With no handler, the exception propagates
                    // as if this middleware were absent.
                    if (WebServer.OnPageException != null)
                    {
                        WebServer.OnPageException(ex);
                    }
                    else
                    {
                        // A bare throw keeps the original stack trace.
                        throw;
                    }
                }
            }
        }
    }
}

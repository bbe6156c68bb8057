// Stand-in for the in-memory Nancy session library (SessionManager, MemorySessionProvider), not served
// here: each browser gets a session kept in memory under a cookie; a session unused for the provider's
// timeout ends.
using System;
using System.Collections.Generic;
using System.Linq;
using Nancy.Bootstrapper;
using Nancy.Cookies;

namespace Nancy.Session
{
    public sealed class MemorySessionProvider
    {
        sealed class Entry { public ISession Session; public DateTime LastAccess; }

        readonly Dictionary<string, Entry> sessions = new Dictionary<string, Entry>();
        readonly TimeSpan timeout;

        public MemorySessionProvider(string cookieName, int timeoutMinutes)
        {
            CookieName = cookieName;
            timeout = TimeSpan.FromMinutes(timeoutMinutes);
        }

        public string CookieName { get; }

        /// <summary>
        /// Returns the session stored under id, or null; a found session counts as used now.
        /// </summary>
        internal ISession Find(string id)
        {
            lock (sessions)
            {
                Entry entry;
                if (id == null || !sessions.TryGetValue(id, out entry)) return null;
                entry.LastAccess = DateTime.UtcNow;
                return entry.Session;
            }
        }

        internal string Add(ISession session)
        {
            var id = Guid.NewGuid().ToString("N");
            lock (sessions) sessions[id] = new Entry { Session = session, LastAccess = DateTime.UtcNow };
            return id;
        }

        /// <summary>
        /// Removes and returns the sessions unused for longer than the timeout.
        /// </summary>
        internal List<ISession> RemoveExpired()
        {
            lock (sessions)
            {
                var expired = sessions.Where(s => DateTime.UtcNow - s.Value.LastAccess > timeout).ToList();
                foreach (var s in expired) sessions.Remove(s.Key);
                return expired.Select(s => s.Value.Session).ToList();
            }
        }
    }

    public sealed class SessionManager
    {
        readonly MemorySessionProvider provider;

        public SessionManager(MemorySessionProvider provider)
        {
            this.provider = provider;
        }

        public event Action<ISession> SessionStart;
        public event Action<ISession> SessionEnd;

        /// <summary>
        /// Before each request the caller's session is found by its cookie, or started; after it a
        /// new session's cookie is sent back.
        /// </summary>
        public void Run(IPipelines pipelines)
        {
            pipelines.BeforeRequest.AddItemToStartOfPipeline(context =>
            {
                foreach (var ended in provider.RemoveExpired()) SessionEnd?.Invoke(ended);
                string id;
                context.Request.Cookies.TryGetValue(provider.CookieName, out id);
                var session = provider.Find(id);
                if (session == null)
                {
                    session = new Session(new Dictionary<string, object>());
                    context.Items[provider.CookieName] = provider.Add(session);
                    SessionStart?.Invoke(session);
                }
                context.Request.Session = session;
                return null;
            });
            pipelines.AfterRequest.AddItemToEndOfPipeline(context =>
            {
                object newId;
                if (context.Response != null && context.Items.TryGetValue(provider.CookieName, out newId))
                    context.Response.WithCookie(new NancyCookie(provider.CookieName, (string)newId, true));
            });
        }
    }
}

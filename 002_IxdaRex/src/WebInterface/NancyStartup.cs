using Nancy;
using Nancy.Bootstrapper;
using Nancy.Session;
using IxdaRex;
using System;
using WebInterface;
namespace WebInterface
{

	public class NancyStartup : IApplicationStartup
	{
		public void Initialize(IPipelines pipelines)
		{
			var sessionManager = new SessionManager(new MemorySessionProvider(BuilderResolver.IncreaseConfig(43767), 10));
			sessionManager.SessionStart += SessionStart;
			sessionManager.SessionEnd += SessionEnd;
			// The earlier OnError handler is passed in together with this one, so the shared
			// handler runs and the error page text is built from the exception message.
			pipelines.OnError += (ctx, ex) =>
			{
				if (WebServer.OnPageException != null)
				{
					WebServer.OnPageException(ex);
				}
				return BuilderResolver.IncreaseConfig(43813) + ex.Message;
			};
			// Runs after the start and end handlers are attached, so the first session already
			// raises SessionStart.
			sessionManager.Run(pipelines);
		}

		private static void SessionStart(ISession session)
		{
			// The id is set only when absent, so it stays the same for the life of the session.
			if (session[BuilderResolver.IncreaseConfig(43792)] == null)
			{
				session[BuilderResolver.IncreaseConfig(43792)] = Guid.NewGuid().ToString();
			}
		}
		private static void SessionEnd(ISession session)
		{
		}
	}
}

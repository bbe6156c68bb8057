/*
 * Exception whose message is fixed text ending in the operation name; when no operation is given,
 * a fixed fallback phrase fills that slot.
 */
using System;

namespace Seldevel.Persistence
{
	public class SessionHasNotBeenPersistedException : Exception
	{
		public SessionHasNotBeenPersistedException(string operation = null) :
			base(string.Format("A session has not been persisted to disk and cannot be {0}.", operation ?? "hell you're playing at there dude/dudette"))
		{
		}
	}
}

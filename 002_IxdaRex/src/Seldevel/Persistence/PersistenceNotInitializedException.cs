using System;

namespace Seldevel.Persistence
{
	/// <summary>
	/// A session without a database was asked for something only a stored session has.
	/// </summary>
	public class PersistenceNotInitializedException : Exception
	{
		public PersistenceNotInitializedException(string message) : base(message)
		{
		}
	}
}

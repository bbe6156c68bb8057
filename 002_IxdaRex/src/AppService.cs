namespace IxdaRex
{
	/// <summary>
	/// The engine's background service as the system knows it; its text is the service's label,
	/// taken from the bundle, under which ServiceInfo installs it.
	/// </summary>
	public sealed class AppService
	{
		public override string ToString ()
		{
			return AssistantLayout.GetAppInfoRes () + ".service";
		}
	}

	/// <summary>The service this process runs as or talks to; StubScope sets it first.</summary>
	public static class ServiceProvider
	{
		public static AppService Service { get; set; }
	}

	public static class AppSettings
	{
		public static string ServiceName { get; set; }
	}

	/// <summary>An exception caught off the main thread, rethrown by StubScope's run loop on the main thread.</summary>
	public static class AppState
	{
		public static System.Exception UnhandledException { get; set; }
	}

	/// <summary>The user's defaults the start reads.</summary>
	public sealed class DefaultsInfo
	{
		public static DefaultsInfo Instance { get; } = new DefaultsInfo ();

		public bool AssistantEnabled => Foundation.NSUserDefaults.StandardUserDefaults.BoolForKey (nameof (AssistantEnabled));
	}
}

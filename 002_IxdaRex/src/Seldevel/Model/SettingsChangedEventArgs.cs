namespace Seldevel.Model
{
	/// <summary>Provides information about what settings changed in the context of the source declaring collector.</summary>
	[Remoting.ConstructClass(Remoting.ConstructType.All)]
	public class SettingsChangedEventArgs : ISettingsChangedEventArgs
	{
		/// <summary>
		/// Identifies the collector whose settings changed; ConfigID names the configuration
		/// involved.
		/// </summary>
		public string CollectorID { get; set; }

		public string ConfigID { get; set; }
	}
}

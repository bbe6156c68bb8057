namespace Seldevel.Model
{
	/// <summary>
	/// Carries the progress percentage and status message of a progress change.
	/// </summary>
	[Remoting.ConstructClass(Remoting.ConstructType.All)]
	public class ProgressChangedEventArgs : IProgressChangedEventArgs
	{
		/// <summary>
		/// Carries the value given to UpdateProgress unchanged; no range is enforced.
		/// </summary>
		public float ProgressPercent { get; set; }

		/// <summary>
		/// Null when the update carried no new message.
		/// </summary>
		public string StatusMessage { get; set; }
	}
}

namespace IxdaRex.Mac
{
	/// <summary>
	/// Only Normal is zero; the skip states are negative, so a value below zero means the user is
	/// not asked now.
	/// </summary>
	public enum NotifyVersionMethod
	{
		/// Ask the user whether to update (used also when checking for updates manually)
		Normal = 0, 

		/// Ask the user whether to update next time the app starts (used as fallback for the 'Install on Quit'
		/// button in the Normal mode, unused on Mac)
		NextVersion = -1,

		/// User has pressed 'Skip this version' (not to be used when checking for updates manually)
		Never = -2, 
	}
}

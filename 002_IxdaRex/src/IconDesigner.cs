using Seldevel.Licensing;
// ReSharper disable PossibleNullReferenceException

namespace IxdaRex
{
	/// <summary>
	/// Outcome of a license dialog: the action taken, the mode in effect and any newly obtained
	/// license.
	/// </summary>
	public sealed class IconDesigner
	{
		public QueueManager ActionTaken { get; set; }
		public LicenseStatusMode EffectiveMode { get; set; }
		public ILicense NewLicense { get; set; }
	}

	/// <summary>
	/// The action a license dialog ended with (IconDesigner.ActionTaken): managerMap (0) none,
	/// categoryInstance a mode change, timerPosition a confirmed close, captionHandle a new license.
	/// </summary>
	public enum QueueManager
	{
		managerMap = 0,
		categoryInstance = 1,
		timerPosition = 2,
		captionHandle = 3
	}
}

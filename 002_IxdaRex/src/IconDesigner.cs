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
}

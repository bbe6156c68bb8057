namespace Seldevel.Licensing
{
	/// <summary>
	/// Exposes the integer values of the license types as plain fields.
	/// </summary>
	public class LicenseTypeShim
	{
		/// <summary>
		/// The free license type.
		/// </summary>
		public int Free = (int)LicenseStatusMode.Free;

		/// <summary>
		/// The standard license type.
		/// </summary>
		public int Standard = (int)LicenseStatusMode.Standard;

		/// <summary>
		/// The professional license type.
		/// </summary>
		public int Professional = (int)LicenseStatusMode.Professional;
	}

	/// <summary>
	/// Mirrors the integer values of SubscriptionStatus as instance fields copied from the enum
	/// when an instance is created, so they stay in step with the enum after a rebuild. Native
	/// interface code reads these numbers instead of the enum itself.
	/// </summary>
	public class SubscriptionStatusShim
	{
		/// <summary>
		/// The terminated subscription status.
		/// </summary>
		public int Terminated = (int)SubscriptionStatus.Terminated;

		/// <summary>
		/// The active subscription status.
		/// </summary>
		public int Active = (int)SubscriptionStatus.Active;

		/// <summary>
		/// The failed subscription status.
		/// </summary>
		public int Failed = (int)SubscriptionStatus.Failed;

		/// <summary>
		/// The cancelled subscription status.
		/// </summary>
		public int Cancelled = (int)SubscriptionStatus.Cancelled;

		/// <summary>
		/// The expired no server subscription status.
		/// </summary>
		public int ExpiredNoServer = (int)SubscriptionStatus.ExpiredNoServer;
	}
}

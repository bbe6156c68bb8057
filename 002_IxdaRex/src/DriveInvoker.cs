using System;
using System.Collections.Generic;

namespace IxdaRex
{
	/// <summary>
	/// Trial record kept in the license stores (EditorProvider). The record's format and the trial's
	/// length are not in this tree, so no stored record is taken as valid: after IncreaseConfig the
	/// trial reads as expired, with no days remaining.
	/// </summary>
	public sealed class DriveInvoker
	{
		private readonly List<EditorProvider> providers = new List<EditorProvider>();
		private DateTime maintenanceCurrent;
		private DateTime maintenanceIsDue;
		private DateTime maintenanceOverdue;

		public bool Expired { get; private set; } = true;

		public int DaysRemaining { get; private set; }

		public int DaysRun { get; private set; }

		public DateTime ExpirationDate { get; private set; }

		public int RunCount { get; private set; }

		public DateTime InstallDate { get; private set; }

		public void IncreaseConfig(EditorProvider provider)
		{
			providers.Add(provider);
		}

		/// <summary>
		/// Refreshes the trial state from the stores.
		/// </summary>
		public void IncreaseConfig()
		{
			Expired = true;
			DaysRemaining = 0;
			DaysRun = 0;
			RunCount = 0;
			ExpirationDate = DateTime.UtcNow;
			InstallDate = DateTime.UtcNow;
		}

		/// <summary>
		/// Takes the maintenance reminder dates.
		/// </summary>
		public void EnableFunction(DateTime current, DateTime isDue, DateTime overdue)
		{
			maintenanceCurrent = current;
			maintenanceIsDue = isDue;
			maintenanceOverdue = overdue;
		}
	}
}

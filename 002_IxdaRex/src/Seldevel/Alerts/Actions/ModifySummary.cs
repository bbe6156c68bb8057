using System;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Settings;
using IxdaRex;
using LocalizationResources;

namespace Seldevel.Alerts.Actions
{
	/// <summary>
	/// An alert action for performing actions on summaries.
	/// </summary>
	public class ModifySummary : AlertAction
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Seldevel.Alerts.Actions.ModifySummary"/> class.
		/// </summary>
		public ModifySummary ()
		{
		}
		
		/// <summary>
		/// Gets the type ID of the action.
		/// </summary>
		/// <value>The type ID.</value>
		public override string TypeID {
			get {
				return Strings.AlertActionModifySummaryTypeID;
			}
		}

		/// <summary>
		/// Gets the type name of the action.
		/// </summary>
		/// <value>The name of the type.</value>
		public override string TypeName {
			get {
				return Strings.AlertActionModifySummaryTypeName;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the host should be added (true) or removed (false) from the summary.
		/// </summary>
		/// <value><c>true</c> if add to summary; otherwise, <c>false</c>.</value>
		[Setting("true", ProductOS.NotSpecified, true)]
		public bool AddToSummary { get; set; }
		
		/// <summary>
		/// Gets or sets the persistent identifier of the summary to be modified.
		/// </summary>
		/// <value>The persistent identifier.</value>
		[Setting]
		public string SummaryID { get; set; }

		public override void PerformAction (FileDictionary state, bool didChange, ITraceEventArgs traceEventArgs)
		{
			// Set before the update so a successful run reports this text, while a
			// ModifySummaryException replaces it with the reason.
			LastPerformResultDescription =	(AddToSummary ? "I added to the summary: " : "I removed from the summary: ") + "'" + SummaryID + "'" ;
					
			try {
				// Expected failures such as a missing or unknown summary only change the result
				// text. Any other exception is raised through TriggerContextException.
				DoAddOrRemove (Collector.CollectorId, Host.HostID);
			} catch (ModifySummaryException me) {
				LastPerformResultDescription = me.Message;
			} catch (Exception e) {
				TriggerContextException (e);
			}
		}

		private void DoAddOrRemove (string collectorID, int hostID)
		{
			// Checked before the lookup so an empty SummaryID gives its own message instead of a
			// "not found" one.
			if(string.IsNullOrEmpty(SummaryID))
				throw new ModifySummaryException ("There is no summary selected to update!");

			ISummary summary = PingServer.FindSummaryByUniqueID(SummaryID);

			if (summary == null)
				throw new ModifySummaryException (string.Format (Strings.CannotUpdateBecauseNoMatchingSummaryParameterizedFormat, SummaryID, Strings.CurrentlyInMsgHistory));

			if (AddToSummary)
				summary.AddHost (collectorID, hostID);
			else
				summary.RemoveHost (collectorID, hostID);
		}

		public override string PerformTestAlert ()
		{
			// For a test alert, errors propagate to the caller and really add or remove the host.
			DoAddOrRemove (Collector.CollectorId, Host.HostID);			
			return null;
		}
		
		protected override void PerformStart ()
		{
		}
		
		protected override void PerformStop ()
		{
		}
	}
		
	/// <summary>
	/// Marks expected, user-facing failures whose message is shown as the action result.
	/// </summary>
	public class ModifySummaryException : Exception
	{
		public ModifySummaryException()
		{
		}
		
		public ModifySummaryException (string message)
			: base(message)
		{
		}
		
		public ModifySummaryException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
		
	}
}

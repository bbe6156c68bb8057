using System;
using System.Threading;

namespace Seldevel.Model
{
	/// <summary>
	/// Stores information about progress and cancel-state of a message and its children.
	/// </summary>
	[Remoting.HasSurrogateType(typeof(ProgressInfoProxy))]
	public class ProgressInfo : Remoting.RemotableService, IProgressInfo
	{
		/// <summary>Token source used to cancel the operation.</summary>
		public CancellationTokenSource CancelTokenSource;



		/// <summary>Stores the total operation count.</summary>
		public float TotalOperations { get; set; }

		/// <summary>Stores the completed operation count.</summary>
		public float CompletedOperations { get; set; }



		/// <summary>This event is fired after an operation is completed</summary>
		public event Action CurrentOperationsCompleted;
		/// <summary>This event is fired whenever the progress information has changed.</summary>
		public event IxdaRex.TextFileCollection ProgressChanged;

		/// <summary>Gets the contract identifier of this instance.</summary>
		public string LoaderID { get { return ContractID; } }
		/// <summary>Stores the last message passed into UpdateProgress.</summary>
		public string LastStatusMessage { get; private set; }



		/// <summary>Constructs the ProgressInfo class on the given transport.</summary>
		public ProgressInfo(Remoting.IServerTransport transport) : base(transport, "", false)
		{
			// Created here so that Cancel always has a source to signal, even before any operation
			// starts.
			CancelTokenSource = new CancellationTokenSource();
		}

		/// <summary>Signals that the current operation has completed.</summary>
		public void SetCurrentOperationCompleted()
		{
			// Fire the event so that the operation's parent can take an action.
            if (CurrentOperationsCompleted != null)
                CurrentOperationsCompleted();
		}

		/// <summary>Updates progress in percent and the last status message.</summary>
		public void UpdateProgress(float percentComplete, string statusMessage = null)
		{
			// A null message leaves LastStatusMessage unchanged, so progress-only updates keep the
			// previous text on record; listeners still receive the null.
			if (statusMessage != null)
				LastStatusMessage = statusMessage;

			// Fire the event so that any listeners can get updated information.
            if (ProgressChanged != null)
                ProgressChanged(new ProgressChangedEventArgs()
                { ProgressPercent = percentComplete, StatusMessage = statusMessage });
		}



		/// <summary>Sets the cancelation flag.</summary>
		public void Cancel() { CancelTokenSource.Cancel(); }
		
		/// <summary>
		/// The explicit implementation forwards to the inherited ContractID, so LoaderID and the
		/// interface always report the same identifier.
		/// </summary>
		string IProgressInfo.ContractID { get { return ContractID; } set { ContractID = value; } }
	}
}

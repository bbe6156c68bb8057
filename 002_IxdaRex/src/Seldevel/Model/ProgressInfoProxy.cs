namespace Seldevel.Model
{
	/// <summary>
	/// Stores information about progress and cancel-state of a message and its children.
	/// </summary>
	[Remoting.ConstructClass(Remoting.ConstructType.Client)]
	public class ProgressInfoProxy : Remoting.Remotable, IProgressInfo
	{
		/// <summary>This event is fired whenever the progress information has changed.</summary>
		public event IxdaRex.TextFileCollection ProgressChanged
		{
			// Handlers are registered by event name on the remote side rather than stored locally,
			// so removal must use the same name string.
			add { SubscribeEvent(value, "ProgressChanged"); }
			remove { UnsubscribeEvent(value, "ProgressChanged"); }

		}
		/// <summary>Gets the contract identifier of this instance.</summary>
		public string LoaderID { get { return ContractID; } }



		/// <summary>Sets the cancelation flag.</summary>
		public void Cancel() { DoRemoteFunction(GetMemberName(nameof(ProgressInfo) + ".Cancel")); }



		/// <summary>Converts from ProgressInfo to ProgressInfoProxy</summary>
		public static implicit operator ProgressInfoProxy(ProgressInfo progressInfo) { return new ProgressInfoProxy() { ContractID = progressInfo.ContractID }; }
		/// <summary>Converts from ProgressInfoProxy no ProgressInfo</summary>
		public static implicit operator ProgressInfo(ProgressInfoProxy license) { return null; }
		
		string IProgressInfo.ContractID { get { return ContractID; } set { ContractID = value; } }
	}
}

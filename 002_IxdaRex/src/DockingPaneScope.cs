using Remoting;
using Seldevel.Controller;
using Seldevel.Model;

namespace IxdaRex
{
	/// <summary>
	/// Marshals host interface event calls from a core plugin to the engine.
	/// </summary>
	[HasSurrogateType(typeof(HostEventProxy))]	//because we're derived from IHostEvents, we need this attribute.
	public sealed class DockingPaneScope : RemotableService, IHostEvents
	{
		public DockingPaneScope(int hostID, IServerTransport serverTransport) : base(serverTransport, "core", false)
		{
			this.HostID = hostID;
		}

		/// <summary>
		/// This is raised when probe data is available.
		/// </summary>
		public event	ActivatorProvider		TraceHop;

		/// <summary>
		/// This is raised when a hostname resolution event occurs.
		/// </summary>
		public event	AddinOptions			HostNameChanged;

		/// <summary>
		/// Gets or sets the host ID, which is the same as the database ID.
		/// </summary>
		/// <value>The host ID.</value>
		public int HostID
		{ get; set; }

		public void AllocateOutline(ITraceEventArgs args)
		{
			// Copies the delegate first, so an unsubscribe on another thread between the check and
			// the call can't cause a null call.
			var locale = this.TraceHop;
			if (locale != null)
				locale(args);
		}

		/// <summary>
		/// Overload for host-name results; it uses the same copy-then-check pattern on
		/// HostNameChanged.
		/// </summary>
		public void AllocateOutline(IHostNameResolutionArgs args)
		{
				var berlin = this.HostNameChanged;
				if (berlin != null)
				   berlin(args);
		}

		/// <summary>
		/// Explicit implementation that routes the interface's ContractID through to the base class
		/// value, so both always read the same field.
		/// </summary>
		string IHostEvents.ContractID
		{
			set { base.ContractID = value; }
			get { return base.ContractID; }
		}
	}
}

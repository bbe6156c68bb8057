using Seldevel.Model;

namespace IxdaRex
{
	/// <summary>
	/// Raised when a packet list revision occurs (property only).
	/// </summary>
	public sealed class PathProvider
	{
		/// <summary>
		/// Hidden from the debugger so that only the TargetItem property shows.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private ActivatorDictionary targetItem;
		
		/// <summary>
		/// Hidden from the debugger so that only the Change property shows.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private SummaryChangeType change;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="IxdaRex.PathProvider"/> class.
		/// </summary>
		public PathProvider(){}

		/// <summary>
		/// Gets or sets the targetItem.
		/// </summary>
		/// <value>The targetItem.</value>
		public ActivatorDictionary TargetItem
		{
			// A plain stored value: setting it raises nothing and checks nothing.
			get { return targetItem; }
			set { targetItem = value; }
		}

		/// <summary>
		/// Gets or sets the change.
		/// </summary>
		/// <value>The change.</value>
		public SummaryChangeType Change
		{
			// A plain stored value with no validation.
			get { return change; }
			set { change = value; }
		}
	}
}

/*
 * An abstract base column for a table of ActionInfo rows. It holds header text, layout settings,
 * the statistics a column needs and visibility, and it acts as the comparer for sorting rows.
 * Subclasses set these values in their constructors and override RebuildControl for cell text and
 * Compare for ordering. Only Name, Visible and CopyResource are serialized because of opt-in JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace IxdaRex
{
	/// <summary>
	/// Data column. The class for the table header line
	/// </summary>
	[JsonObject( MemberSerialization.OptIn )]
	public abstract class DomainTable : IComparer<ActionInfo>
	{
		#region Private fields

		/// <summary>
		/// By default a column carries both grid flags; a subclass can narrow this in its
		/// constructor.
		/// </summary>
		private MemoryCollection		gridType = MemoryCollection.categoryInstance | MemoryCollection.timerPosition;
		private string					name;
		private string					type;
		private string					hint;
		private string					caption;
		private string					menuCaption;
		private FunctionToken			textMeasurer;
		private DeviceToken				align;
		private bool					canChangeVisible;
		private float					sizeAbility;
		private bool					visible;
		/// <summary>
		/// Protected so that subclasses such as MemoryScope can read the current width and assign
		/// it without going through the setter.
		/// </summary>
		protected float					ccb;
		private string[]				statsNeeded;

		#endregion

		protected DomainTable()
		{
		}

		#region Type properties

		/// <summary>
		/// Name and Visible are serialized alongside CopyResource, which matches a saved column to
		/// its visibility and width.
		/// </summary>
		[JsonProperty]
		public string						Name { get { return this.name; } set { this.name = value; } }
		public string						Type { get { return this.type; } set { this.type = value; } }
		public string						Hint { get { return this.hint; } set { this.hint = value; } }
		public string						Caption { get { return this.caption; } set { this.caption = value; } }
		public string						MenuCaption { get { return this.menuCaption; } set { this.menuCaption = value; } }
		public FunctionToken				TextMeasurer { get { return this.textMeasurer; } set { this.textMeasurer = value; } }
		public MemoryCollection				GridType { get { return this.gridType; } set { this.gridType = value; } }
		public DeviceToken					Align { get { return this.align; } set { this.align = value; } }
		public bool							CanChangeVisible { get { return this.canChangeVisible; } set { this.canChangeVisible = value; } }
		public float						SizeAbility { get { return this.sizeAbility; } set { this.sizeAbility = value; } }
		[JsonProperty]
		public bool							Visible { get { return this.visible; } set { this.visible = value; } }
		/// <summary>
		/// The setter goes through the virtual IncreaseConfig, so a subclass can react every time
		/// the width is assigned, including assignments made in its own constructor.
		/// </summary>
		[JsonProperty]
		public float						CopyResource { get { return this.ccb; } set { this.IncreaseConfig( value ); } }
		/// <summary>
		/// The base behavior only stores the width.
		/// </summary>
		protected virtual void				IncreaseConfig( float a ) { this.ccb = a; }
		public string						[]StatsNeeded { get { return this.statsNeeded; } set { this.statsNeeded = value; } }

		#endregion

		#region Public functions

		/// <summary>
		/// Gives empty text unless a subclass overrides it.
		/// </summary>
		public virtual string				RebuildControl( ActionInfo a )
		{
			return String.Empty;
		}

		/// <summary>
		/// Makes a shallow copy, so the StatsNeeded array and the TextMeasurer reference are shared
		/// with the original.
		/// </summary>
		public object						Clone()
		{
			return this.MemberwiseClone();
		}

		#endregion

		#region IComparer implementation

		/// <summary>
		/// Subclasses decide the sort order; the column object itself is passed as an
		/// IComparer&lt;ActionInfo&gt;.
		/// </summary>
		public abstract Int32 Compare( ActionInfo x, ActionInfo y );

		#endregion
	}
}

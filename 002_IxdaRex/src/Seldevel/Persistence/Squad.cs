using System;
using System.Text.RegularExpressions;
using Remoting;

namespace Seldevel.Persistence
{
	[ConstructClass(ConstructType.All)]
	public class Squad : ISquad
	{
		/// <summary>
		/// Matches "Untitled Squad" with an optional trailing number, e.g. "Untitled Squad 3" or
		/// "Untitled Squad ".
		/// </summary>
		static readonly Regex _defaultDescriptionRegex = new Regex (@"^Untitled Squad \d*$");

		public int DbId { get; set; }

		public Guid Guid { get; set; }

		public DateTime CreatedTimestamp { get; set; }

		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		/// <value>The description.</value>
		public string Description { get; set; }

		public bool IsCurrentlyRunning { get; set; }

		/// <summary>
		/// If the current squad editing session was just started by adding a new squad
		/// then it will have a newly drawn GUID and a generic description.
		/// </summary>
		/// <value><c>true</c> if this instance is newly added otherwise, <c>false</c>.</value>
        public bool IsNewlyCreated { get; set; }

		/// <summary>
		/// Returns true if the description for this squad is of the default untitled form.
		/// </summary>
		/// <value><c>true</c> if this instance has default description; otherwise, <c>false</c>.</value>
        public bool HasDefaultDescription
        {
            get
            {
                // A null description counts as not default.
                return Description != null && _defaultDescriptionRegex.IsMatch(Description);
            }
        }
	}
}

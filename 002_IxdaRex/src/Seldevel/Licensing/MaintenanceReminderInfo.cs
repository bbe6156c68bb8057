using System;
using Newtonsoft.Json;

namespace Seldevel.Licensing
{
	/// <summary>
	/// Represents a maintenance reminder, if any.
	/// </summary>
	public class MaintenanceReminderInfo
   {
      /// <summary>
      /// Creates an empty reminder; Mode starts at the enum's zero value and DateTime stays null
      /// until a date is set.
      /// </summary>
      public MaintenanceReminderInfo ()
      {
      }

      /// <summary>
      /// The maintenance reminder mode.
      /// </summary>
      public MaintenanceReminderMode Mode { get; set; }

      /// <summary>
      /// The date that today must be before in UTC.
      /// </summary>
      public DateTime? DateTime { get; set; }
   }
}

using MetaUI;
using System.Collections.Generic;
using System.ComponentModel;
using Remoting;

namespace Seldevel.Model
{
    /// <summary>
    /// How often an action repeats.
    /// </summary>
    public enum RepeatAt // More or less like time repeat
    {
        /// <summary>
        /// Never repeats.
        /// </summary>
        Never,
        /// <summary>
        /// Runs one time.
        /// </summary>
        Once,
        /// <summary>
        /// Runs every hour.
        /// </summary>
        Hourly,
        /// <summary>
        /// Runs every day.
        /// </summary>
        Daily,
        /// <summary>
        /// Runs on weekdays.
        /// </summary>
        Weekdays,
        /// <summary>
        /// Runs at the weekend.
        /// </summary>
        Weekend,
        /// <summary>
        /// Runs every week.
        /// </summary>
        Weekly,
        /// <summary>
        /// Runs every month.
        /// </summary>
        Monthly,
        /// <summary>
        /// Runs every year.
        /// </summary>
        Yearly
    }

    /// <summary>
    /// Details of a summary, without its events.
    /// </summary>
    [Contract(1)]
    public interface ISummaryDetails : INotifyPropertyChanged
    {
        /// <summary>
        /// Marks the summary that covers all targets.
        /// </summary>
        [Member(1)]
        bool IsAllTargets              { get; set; }

        /// <summary>
        /// The ID that IPingServer summary calls take.
        /// </summary>
        [Member(2)]
        string UniqueID                { get; set; }

        /// <summary>
        /// The display name of the summary.
        /// </summary>
        [Member(3)]
        string Name                    { get; set; }

        /// <summary>
        /// The database key of the summary.
        /// </summary>
        [Member(4)]
        int DbId                       { get; set; }

        /// <summary>
        /// The configuration ID of the summary.
        /// </summary>
        [Member(5)]
        string ConfigurationID         { get; set; }

        /// <summary>
        /// The hosts in the summary, each a pair of collector and host ID.
        /// </summary>
        [Member(6)]
        List<ISummaryItem> Hosts       { get; set; }
    }

    /// <summary>
    /// A host of a collector that is part of a summary.
    /// </summary>
    [Contract(1)]
    public interface ISummaryItem
    {
        /// <summary>
        /// The collector the host belongs to.
        /// </summary>
        [Member(1)]
        string CollectorID             { get; set; }

        /// <summary>
        /// The host within that collector.
        /// </summary>
        [Member(2)]
        int HostID                     { get; set; }

        /// <summary>
        /// The database key of this item.
        /// </summary>
        [Member(3)]
        int DbId                       { get; set; }
    }
}

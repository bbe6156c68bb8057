using System;
using Remoting;

namespace Seldevel.Model
{
    /// <summary>
    /// Dataclass inheriting EventArgs that allows the client to understand the progress of a server-side
    /// process.
    /// </summary>
    [Contract(1)]
    public interface IProgressChangedEventArgs
    {
        /// <summary>
        /// Percentage 0-100%.
        /// </summary>
        [Member(1)]
        float ProgressPercent { get; set; }

        /// <summary>User-visible status message describing the state of the operation.</summary>
        [Member(2)]
        string StatusMessage  { get; set; }
    }

    /// <summary>
    /// An interface that can be used to allow communications between DescritizeDistribution
    /// and the UI
    /// Adds methods to IDPactionLoader and will be implemented by a remoting proxy object
    /// </summary>
    [Contract(1)]
    public interface IProgressInfo
    {
        /// <summary>
        /// Reports percent and message changes to the client.
        /// </summary>
        event IxdaRex.TextFileCollection ProgressChanged;
        /// <summary>
        /// Has no Member number. It is an identifier separate from ContractID.
        /// </summary>
        string LoaderID                { get; }

        /// <summary>
        /// This is a UUID for the object.
        /// </summary>
        [Member(1)]
        string ContractID              { get; set; }
        
        /// <summary>
        /// Asks the server-side process to stop.
        /// </summary>
        void Cancel();
    }
}

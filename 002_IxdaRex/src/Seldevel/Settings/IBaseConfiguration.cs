using System;
using Remoting;

namespace Seldevel.Settings
{
    /// <summary>
    /// Tightly bound meta and settings for the use of the client and server.
    /// Basically a collector needs one of these to operate.
    /// </summary>
    [Contract(1)]
    public interface IBaseConfiguration
    {
        /// <summary>
        /// The name shown for the configuration.
        /// </summary>
        [Member(1)]
        String Name                  { get; set; }
        /// <summary>
        /// The ID that collectors and summaries store as ConfigurationID.
        /// </summary>
        [Member(2)]
        String ID                    { get; set; }
        /// <summary>
        /// The settings that go with this configuration.
        /// </summary>
        [Member(3)]
        ISharedSettings Shared       { get; set; }
    }

    /// <summary>
    /// Something the client can send to serverside to always be able to use.
    /// (Think more like a restricted remoting and WCF data contract object.)
    /// </summary>
    [Contract(1)]
    public interface IMetaStuff
    {
        /// <summary>
        /// Three strings that travel as one contract object.
        /// </summary>
        [Member(1)]
        String Traits                 { get; set; }
        /// <summary>
        /// The settings part of the meta data.
        /// </summary>
        [Member(2)]
        String Settings               { get; set; }
        /// <summary>
        /// The template part of the meta data.
        /// </summary>
        [Member(3)]
        String Template               { get; set; }
    }
}

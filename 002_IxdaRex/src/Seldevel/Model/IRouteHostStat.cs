using MetaUI;
using IxdaRex;
using System;
using Remoting;

namespace Seldevel.Model
{
    /// <summary>
    /// A non-collapsed information about the status of a host in a network at a given time.
    /// Only available to the client when a collector has session history to load from.
    /// </summary>
    [Contract(1)]
    public interface IRouteHostStat
    {
        /// <summary>Database ID for the host - any host, though only host stat data is currently serialized</summary>
        [Member(1)]
        int HostID                     { get; set; }

        /// <summary>
        /// The status mode of this host.
        /// </summary>
        [Member(2)]
        StoreConverter HostStatusMode                { get; set; }

        /// <summary>DatTime start of range</summary>
        [Member(3)]
        DateTime RangeStart            { get; set; }

        /// <summary>DatTime end of range</summary>
        [Member(4)]
        DateTime RangeEnd              { get; set; }

        // information for collapsed packets.
        [Member(5)]
        byte[] StatValues { get; set; }

        /// <summary>
        /// Gets or sets a stat by its definition.
        /// </summary>
        object this[IHostStatDef ColumnType] { get; set; }

        /// <summary>
        /// Returns defaultValue when the stat cannot be read.
        /// </summary>
        T GetValue<T>(ProjectOptions<T> columnType, T defaultValue=default(T));

        /// <summary>
        /// Does the same as the other overload, but looks the stat up by definition.
        /// </summary>
        T GetValue<T>(IHostStatDef columnType, T defaultValue=default(T));

        /// <summary>
        /// Stores a typed stat value.
        /// </summary>
        void SetValue<T>(ProjectOptions<T> columnType, T value);

        /// <summary>
        /// Clears the stat values.
        /// </summary>
        void ClearStats();

        /// <summary>
        /// Has no Member number, so it is set locally, for example through SetStatDefs.
        /// </summary>
        ActionLoader StatDefs          { get; set; }
    }

    /// <summary>
    /// How PacketToMap is able to discover new packets.
    /// </summary>
    [Contract(1)]
    public interface IRouteHostStats
    {
        /// <summary>
        /// Divide the number of counts in each time index by the number of good packets to get
        /// some likelihood something bad will happen.
        /// </summary>
        [Member(1)]
        int[] RouteHosts               { get; set; }

        /// <summary>
        /// The stats for each host.
        /// </summary>
        [Member(2)]
        IRouteHostStat[] Stats         { get; set; }

        /// <summary>
        /// Gives the stats the definitions they need to read StatValues.
        /// </summary>
        void SetStatDefs(ActionLoader statDefs);
    }
}

using MetaUI;
using System;
using Remoting;

namespace Seldevel.Model
{
    /// <summary>
    /// Flyweight used when noting stored values in RouteHostStat.
    /// </summary>
    [Contract(1)]
    public interface IHostStatDef
    {
        /// <summary>Database ID of the definition.</summary>
        [Member(1)]
        int StatDefID          { get; set; }

        /// <summary>Human readable name of stat</summary>
        [Member(2)]
        string Name            { get; set; }

        /// <summary>Human readable data type of stat if known.</summary>
        /// <see cref="HostStat"/>
        [Member(3)]
        TypeCode TypeCode      { get; set; }

        /// <summary>Default value if null.</summary>
        object DefaultValue    { get; set; }

        /// <summary>Display location of object or -1 for hidden.</summary>
        int RelativePosition   { get; set; }
    }
}

using Seldevel.Model;

namespace IxdaRex
{
    /// <summary>
    /// The default implementation of <see cref="IRouteHostStats"/> interface.
    /// </summary>
    [Remoting.ConstructClass(Remoting.ConstructType.All)]
    public sealed class PageFactory : IRouteHostStats
    {
        #region Public Properties
        /// <summary>
        /// Gets or sets the route's targethost ids.
        /// </summary>
        public int[] RouteHosts { get; set; }
        /// <summary>
        /// Gets or sets the statistics for each host on the route.
        /// </summary>
        public IRouteHostStat[] Stats { get; set; }
        #endregion

        /// <summary>
        /// Assigns columns to route statistics. This method is a shortcut
        /// that allows to iterate all hosts on this route and assign them
        /// with proper <paramref name="statDefs"/>.
        /// </summary>
        /// <param name="statDefs">Column definitions to assign.</param>
        public void SetStatDefs(ActionLoader statDefs)
        {
            // When Stats is null nothing is assigned; entries inside the array are assumed to be
            // non-null.
            if (Stats != null)
                foreach (IRouteHostStat stat in Stats)
                    stat.StatDefs = statDefs;
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using Seldevel.Model;

namespace IxdaRex
{
    /// <summary>
    /// Represents a collection of <see cref="ActionInvoker"/> objects
    /// </summary>
    /// <remarks>
    /// This class handles generation of <see cref="ActionInvoker.RouteId"/>
    /// for routes, automatically ensuring that each route has unique ID.
    ///
    /// This object does not handle generation of database IDs
    /// (<see cref="ActionInvoker.DbId"/>) in any manner.
    /// </remarks>
    public sealed class TreeNodeType
    {
        #region Members
        /// <summary>
        /// Only ever increases; Clear does not reset it, so IDs are never reused within one
        /// collection.
        /// </summary>
        private int _routeId = 0;
        private List<ActionInvoker> _nodes = new List<ActionInvoker>(4);
        #endregion

        #region Private Properties
        /// <summary>
        /// Gets the ID for next route.
        /// </summary>
        private int NextRouteID
        {
            // Post-increment, so the first route gets 0.
            get { return _routeId++; }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets a list of objects contained in this collection.
        /// </summary>
        public IList<ActionInvoker> Values
        {
            get { return _nodes; }
        }
        #endregion

        #region Container Methods
        /// <summary>
        /// Clears all members of this collection.
        /// </summary>
        public void Clear()
        {
            _nodes.Clear();
        }

        /// <summary>
        /// Appends new item to collection, assigning it with unique
        /// Route ID.
        /// </summary>
        /// <param name="value">Item to append.</param>
        public void Add(ActionInvoker value)
        {
            value.RouteId = NextRouteID;
            _nodes.Add(value);
        }

        /// <summary>
        /// Appends multiple items to collection, assigning each one with
        /// unique Route ID.
        /// </summary>
        /// <param name="value">Collection of items to append.</param>
        public void AddRange(IEnumerable<ActionInvoker> value)
        {
            // Enumerates value twice, once here and once in AddRange, so a lazily built sequence
            // would yield different objects and the stored items would lack their IDs.
            foreach (ActionInvoker rt in value)
                rt.RouteId = NextRouteID;

            _nodes.AddRange(value);
        }

        /// <summary>
        /// Gets the <see cref="ActionInvoker"/> with specific ID.
        /// </summary>
        /// <param name="routeId">ID of the route presumably stored in a collection.</param>
        /// <returns>Route with the specified index or null,
        /// if not found.</returns>
        public ActionInvoker GetByRouteId(int routeId)
        {
            // A linear scan; returns the first match in insertion order.
            for (int i = 0; i < _nodes.Count; i++)
                if (_nodes[i].RouteId == routeId)
                    return _nodes[i];

            return null;
        }

        /// <summary>
        /// Gets the <see cref="ActionInvoker"/> with specific
        /// database's ID.
        /// </summary>
        /// <param name="dbId">Database ID of the route presumably stored
        /// in a collection.</param>
        /// <returns>Route with the specified database ID or null,
        /// if not found.</returns>
        public ActionInvoker GetByDbId(int dbId)
        {
            for (int i = 0; i < _nodes.Count; i++)
                if (_nodes[i].DbId == dbId)
                    return _nodes[i];

            return null;
        }
        #endregion

        #region Misc Methods
        /// <summary>
        /// Returns a route with the same hosts as the given one, adding the
        /// given route when there is none yet
        /// </summary>
        /// <param name="route">route to resolve</param>
        /// <param name="existing">set if the route was aready there</param>
        /// <returns>route (maybe an existing, identifcal one)</returns>
        public ActionInvoker GetRoute(ActionInvoker route, out bool existing)
        {
            DeviceManager temp = new DeviceManager { route = route };
            existing = false;

            // Sets a provisional ID before the match check; if the route is new, Add overwrites it
            // with NextRouteID.
            temp.route.RouteId = _nodes.Count;

            // This flag is set on the given route even when an existing route is returned instead.
            temp.route.IsComplete = true;

            /* see if we have this exact same route */
            ActionInvoker mrt = _nodes.Where(temp.IsAHopDifference).FirstOrDefault();
            if (mrt != null)
            {
                existing = true;
                return mrt;
            }

            Add(temp.route);
            return temp.route;
        }
        #endregion
        private sealed class DeviceManager
        {
            internal ActionInvoker route;

            public DeviceManager() {}

            internal bool IsAHopDifference(ActionInvoker trt)
            {
                // Compares the stored route's hosts against the candidate route's hosts.
                return trt.Hosts.HasSameHosts(route.Hosts);
            }
        }
    }
}

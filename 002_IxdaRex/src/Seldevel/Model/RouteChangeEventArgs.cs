namespace Seldevel.Model
{
	/// <summary>
	/// Used to create a message to indicate what route nodes have changed.
	/// </summary>
	[Remoting.ConstructClass(Remoting.ConstructType.All)]
	public class RouteChangeEventArgs : IRouteChangeEventArgs
	{
		/// <summary>
		/// Names the collection whose route changed.
		/// </summary>
		public string CollectionID { get; set; }

		/// <summary>
		/// Lists the IDs of the route nodes that changed.
		/// </summary>
		public int[] HostIDs { get; set; }
	}
}

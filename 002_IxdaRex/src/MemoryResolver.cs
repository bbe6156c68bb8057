/*
 * Holds a collector id together with one host's id, alias and name, all settable.
 */
using Remoting;
using Seldevel.Model;

namespace IxdaRex {
	[ConstructClass(ConstructType.Unknown)]
	public sealed class MemoryResolver : IHostNameResolutionArgs {
		public MemoryResolver() {

		}

		/// <summary>
		/// Copies the three host values; CollectorID is not set here and stays null until assigned.
		/// </summary>
		public MemoryResolver(IHost host)
		{
			HostID = host.HostID;
			AliasName = host.AliasName;
			HostName = host.HostName;
		}

		public string CollectorID
		{
			get
			{
				return collectorId;
			}
			set
			{
				collectorId = value;
			}
		}
		public int HostID
		{
			get
			{
				return hostId;
			}
			set
			{
				hostId = value;
			}
		}
		public string AliasName
		{
			get
			{
				return aliasName;
			}
			set
			{
				aliasName = value;
			}
		}
		public string HostName
		{
			get
			{
				return hostName;
			}
			set
			{
				hostName = value;
			}
		}

		string collectorId;
		int hostId;
		string aliasName;
		string hostName;
	}
}

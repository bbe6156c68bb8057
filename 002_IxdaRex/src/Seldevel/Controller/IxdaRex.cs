/*
 * Gathers the services a client uses over one server link and builds the stat and column
 * definitions from that server. Create is the only way to get a ServerConnection: it subscribes to
 * the transport, awaits SetPingServer to load definitions, then assigns the license, alert,
 * transport and screen services. A ForcefullyDisconnected state from the transport is raised again
 * as this object's ForcefullyDisconnected event. ServerConnections is a bare list of these
 * objects.
 */
using System;
using System.Collections.Generic;
using Seldevel.Controller;
using Seldevel.Settings;
using Remoting;
using Seldevel.Common;
using System.Threading.Tasks;
using Seldevel.Model;
using Seldevel.Licensing;
using Seldevel.Alerts;
using ScreenService;
using IxdaRex;

namespace Seldevel.Controller
{
	public class ServerConnections : List<ServerConnection>
	{
		public ServerConnections()
		{	
		}
	}

	public class ServerConnection
	{
		/// <summary>
		/// Private, so only Create builds instances; with a null transport no disconnect handler is
		/// attached and the event never fires.
		/// </summary>
		ServerConnection( IClientTransport transport )
		{
			if ( transport != null )
			{
				transport.ConnectionChangedEvent += Transport_ConnectionChangedEvent;
			}
		}

		/// <summary>
		/// Local definitions from the parameterless ActionLoader are always loaded first. With a
		/// ping server they are replaced by ones built from the server's host stat map, and both
		/// column definition sets are built and pointed at them. Without one, TargetColumnDefs and
		/// SummaryColumnDefs stay null.
		/// </summary>
		private async Task SetPingServer( IPingServer pingServer )
		{
			PingServer = pingServer;

            // always load local stat defs as well- getting hostname info if nothing else
            AllStatDefs = new ActionLoader();
            
			if ( PingServer != null )
			{
				var map = await PingServer.GetAllHostStatDefs().ConfigureAwait(false);
				AllStatDefs = new ActionLoader( map );
                TargetColumnDefs = SolutionCollection.IncreaseConfig( MemoryCollection.categoryInstance, ClientScope.managerMap );
                TargetColumnDefs.StatDefs = AllStatDefs;
                SummaryColumnDefs = SolutionCollection.IncreaseConfig( MemoryCollection.timerPosition, ClientScope.managerMap );
                SummaryColumnDefs.StatDefs = AllStatDefs;
            }
		}

		public event Action ForcefullyDisconnected;

		public IPingServer PingServer { get; private set; }

		public IClientTransport Transport { get; private set; }

        public ILicenseService LicenseService { get; private set; }

        public IAlertSystem AlertSystem { get; private set; }

		public IScreenService ScreenService { get; private set; }

		public ILicense License
		{
			get
			{
				return 
					LicenseService.GetCurrent();
			}
		}

		public ActionLoader AllStatDefs { get; private set; }

		public bool IsRemoting
		{
			get { return Transport != null; }
		}

		public static async Task<ServerConnection> Create( IClientTransport transport, IPingServer pingServer, ILicenseService licenseService, IAlertSystem alertSystem, IScreenService screenService )
		{
			var serverConnection = new ServerConnection(transport);
			// Awaited before the other services are assigned, so SetPingServer must not use
			// LicenseService, AlertSystem, Transport or ScreenService.
			await serverConnection.SetPingServer(pingServer).ConfigureAwait(false);
            serverConnection.LicenseService = licenseService;
            serverConnection.AlertSystem = alertSystem;
			serverConnection.Transport = transport;
			serverConnection.ScreenService = screenService;
			return serverConnection;
		}

		private void Transport_ConnectionChangedEvent( IClientTransport transport, ConnectionState state )
		{
			if ( state == ConnectionState.ForcefullyDisconnected )
			{
                if ( ForcefullyDisconnected != null )
                    ForcefullyDisconnected();
			}
		}

        public TextFileType TargetColumnDefs = null;

        public TextFileType SummaryColumnDefs = null;
    }
}

/*
 * Disposable contract, so callers call Dispose when done with it. It returns a SolutionList for a
 * session Guid, arrays of ISessionSnapshot, or one snapshot for a collector Guid. It also exposes
 * the alert config, squad (PackageStream) and aggregate-sample (TextFileSettings) objects.
 * Subscribers receive an Action<Exception> event and two DockingPaneCollection events.
 */
using System;
using Seldevel.Controller;
using Seldevel.Settings;
using Seldevel.Alerts;
using Seldevel.Common;
using Seldevel.Persistence;

namespace IxdaRex
{
	public interface PartitionType : IDisposable
	{
		event Action<Exception> IncreaseConfig;
		SolutionList LoadToolbox (Guid sessionID);
		SolutionList BatchBuildMenuItem (Guid sessionID, string originalTarget);
		ISessionSnapshot [] PublishReference ();
		ISessionSnapshot [] DeployCommand ();
		bool CheckPlugin ();
		SessionSnapshot EnableFunction (Guid CollectorID);

		void ExtractBitmap (int i);
		string CloseTextFile (string target);

		DomainList AlertConfigStorage { get; }
		PackageStream SquadStorage { get; }
		TextFileSettings AggregateSampleRequests { get; }

		event DockingPaneCollection RebuildControl;
		event DockingPaneCollection CopyResource;
	}
}

/*
 * Contract over ISquad objects and their sessions and summaries, exposed by PartitionType as
 * SquadStorage. Some methods return arrays of squads, of sessions for a squad ID, or of summaries
 * for an int. Others take a squad, session, summary, entry or ID and return nothing.
 */
using Seldevel.Controller;
using Seldevel.Persistence;

namespace IxdaRex
{
	public interface PackageStream
	{
		ISquad [] IncreaseConfig ();
		void RebuildControl (int hop);
		void CopyResource (ISquad summaryEntry);
		ISquad PublishReference (string persistencePath);
		ISquadSession [] EnableFunction (int squadID);
		void CheckPlugin (ISquadSession session);
		void DeployCommand (int squadID);
		void DeployCommand (string alertConfigID, int squadID);
		void CloseTextFile (ISquadSummary systemConfig);
		void ExtractBitmap (ISquadSummaryEntry scriptInfo);
		void LoadToolbox (int v);
		void DisposeToolbox (int v);
		void DisposeToolbox (int v, string squadID, int systemID);
		ISquadSummary [] BatchBuildMenuItem (int v);
	}
}

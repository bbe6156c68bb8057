/*
 * Declares the contract for a session-backed collector. It has an identity (DbID, SessionID), a
 * persistence mode that BuildComponent receives, and a parameterless notification event. Most of
 * its operations take a PartitionProvider and Hosts, and several are bounded by start and end
 * DateTimes or by a count.
 */
using System;
using System.Collections.Generic;
using Seldevel.Model;
using Seldevel.Controller;
using Seldevel.Persistence;

namespace IxdaRex
{
	public interface FormConverter
	{
		int DbID { get; }
		Guid SessionID { get; set; }
		SessionPersistenceMode PersistenceMode { get; }
		event Action UncheckView;
		void BuildComponent( SessionPersistenceMode mode );
		int AdHocLoadCycles { get; }
		string OriginalTarget { get; set; }
		void JoinDialog( PartitionProvider partition, Hosts hosts, ProgressInfo progress );
		void GenerateIcon();
		void NavigateMenuItem( PaneInvoker pane, PartitionProvider partition, Hosts hosts );
		/// <summary>
		/// Returns an ArraySegment rather than a list, so implementations can expose a slice of an
		/// existing PaneInvoker array without copying it.
		/// </summary>
		ArraySegment<PaneInvoker> SelectOptions( PartitionProvider partition, Hosts hosts, DateTime start, DateTime end );
		/// <summary>
		/// An implementation must assign both out DateTimes before it returns normally, so callers
		/// always receive a range.
		/// </summary>
		void DetachWindow( PartitionProvider partition, Hosts hosts, out DateTime start, out DateTime end );
		List<FormEditor> QuoteContext( PartitionProvider partition, Hosts hosts, int count );
		void ExitAction( PartitionProvider partition, Hosts hosts, DateTime start, DateTime end, int count );
		FormEditor ShowCondition( PartitionProvider partition, Hosts hosts, DateTime time );
		void FindCommand( PartitionProvider partition, DateTime start, DateTime end );
		void CleanStream( DatabaseTable table );
		void FindLine( int value );
		void CloseProcess();
		void RegisterQueue();
		bool RegisterFile { get; }
		void AddDevice( ClientConverter converter );
	}
}

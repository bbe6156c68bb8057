/*
 * Contract for a persisted session object that exposes a database ID, a session Guid, persistence
 * and dynamic DNS modes, and two events. Most methods take a DatabaseEventArgs and a Hosts pair,
 * often with a DateTime range, and either write data or return records. Modes are read through
 * get-only properties and changed only through separate methods, so implementers must keep each
 * property in step with its setter method.
 */
using System;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Controller;
using System.Collections.Generic;

namespace IxdaRex {
    public interface PcitureProvider {
        /// <summary>
        /// Event typed by the EditorProvider delegate, unlike JoinNode, which uses a plain Action.
        /// </summary>
        event EditorProvider ReplaceRegistry;
        int DbID { get; }
        Guid SessionID { get; set; }
        SessionPersistenceMode PersistenceMode { get; }
        event Action JoinNode;
        /// <summary>
        /// Setter for PersistenceMode, because that property is get-only.
        /// </summary>
        void ReduceAction( SessionPersistenceMode p0 );
        DynamicDnsMode DynamicDnsMode { get; }
        /// <summary>
        /// Setter for DynamicDnsMode, the only way to change the get-only property.
        /// </summary>
        void RebuildAction( DynamicDnsMode p0 );
        int AdHocLoadCycles { get; }
        string OriginalTarget { get; set; }
        void HideOptions( DatabaseEventArgs p0, Hosts p1, ProgressInfo p2 );
        void RebuildDatabase();
        void NavigateBookmark( SolutionSite p0, DatabaseEventArgs p1, Hosts p2 );
        /// <summary>
        /// Returns an ArraySegment, so callers must honour its Offset and Count rather than reading
        /// the whole backing array.
        /// </summary>
        ArraySegment<SolutionSite> PrintEmulator( DatabaseEventArgs p0, Hosts p1, DateTime p2, DateTime p3 );
        /// <summary>
        /// Reports a pair of DateTimes through out parameters, which the implementation must assign
        /// before returning.
        /// </summary>
        void HideBookmark( DatabaseEventArgs p0, Hosts p1, out DateTime p2, out DateTime p3 );
        /// <summary>
        /// Like the other record queries, it is scoped by the database arguments and a Hosts value;
        /// here an int limits the query.
        /// </summary>
        List<TextFileSerializer> ReplaceSolution( DatabaseEventArgs p0, Hosts p1, int p2 );
        /// <summary>
        /// Takes a DateTime range plus two int arguments, on top of the usual database and hosts
        /// pair.
        /// </summary>
        void IncreaseQueue( DatabaseEventArgs p0, Hosts p1, DateTime p2, DateTime p3, int p4, int p5 );
        void TestReference( Hosts p0 );
        void UpdateToolbar( ViewToken p0 );
        TextFileSerializer CleanProcess( DatabaseEventArgs p0, Hosts p1, DateTime p2 );
        void AllocateStream( DatabaseEventArgs p0, Hosts p1, DateTime p2, DateTime p3 );
        void ConnectToolbox( EditorHelper p0 );
        void ReduceProject( int p0 );
        void ListFile();
        void BuildDomain();
        bool ExitOptions { get; }
        void IncreaseDialog( ViewToken p0 );
    }
}

/*
 * Keeps a registry of host stat definitions keyed by name without regard to case. It numbers each
 * definition in registration order and caches typed references to ten well-known ones so callers
 * can read them directly. Every constructor and the copy method register through the
 * single-definition ReplaceRegistry overload, which keeps positions and typed properties in step
 * with the dictionary. Lookups work by name, by StatDefID, or through an indexer that throws when
 * the name is absent. A subset copy can be cut by an ID list, and each copy points back to the
 * root registry through AllStatDefs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Numerics;

namespace IxdaRex {
	public sealed class ControlEventArgs {
		public static string addressHandle;
		public static string idHeader;
		public static string optionsInitialized;
		public static string containerCount;
		public static string captionInstance;
		public static string managerInstance;
		public static string lastColor;
		public static string currentSession;
		public static string rootLine;
		public static string outputDisposed;

		/// <summary>
		/// Holds one definition per name; the comparer makes "Average" and "average" the same key,
		/// so a later registration under either spelling replaces the earlier one.
		/// </summary>
		Dictionary<string, Seldevel.Model.IHostStatDef> statDefsByName;
		/// <summary>
		/// Next relative position to hand out; it only grows, so a replaced name still uses up a
		/// number, e.g. registering A, B, then A again leaves B at 1 and the new A at 2.
		/// </summary>
		int nextPosition;
		/// <summary>
		/// When true, each registered definition also gets its StatDefID overwritten with its
		/// position; only the defaults constructor sets it.
		/// </summary>
		bool assignIds;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		ControlEventArgs allStatDefs;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		RegistryTree<string> configName;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		RegistryTree<Seldevel.Controller.CollectorStatus> collectorStatus;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		RegistryTree<float> lastLatency;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		RegistryTree<float> jitter;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		RegistryTree<float> average;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		RegistryTree<float> minimum;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		RegistryTree<float> maximum;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		RegistryTree<int> totalPacketCount;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		RegistryTree<int> lostPacketCount;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		RegistryTree<ushort> hostHopNumber;

		public ControlEventArgs() {
			statDefsByName = new Dictionary<string, Seldevel.Model.IHostStatDef>(20, StringComparer.OrdinalIgnoreCase); }

		/// <summary>
		/// A call with no arguments resolves to the parameterless constructor, so IDs are assigned
		/// only when true is passed explicitly.
		/// </summary>
		public ControlEventArgs(bool withDefaults = false) : this() {
			assignIds = withDefaults;
			if(withDefaults) {
				// Fixed order matters: with IDs assigned, the config name gets position and ID 0
				// and the hop number gets 9; latency, average, minimum and maximum start as NaN
				// while jitter and the counters start at zero.
				ReplaceRegistry(new RegistryTree<string>(ContextTree.ReplaceRegistry(2634), string.Empty));
				ReplaceRegistry(new RegistryTree<Seldevel.Controller.CollectorStatus>(ContextTree.ReplaceRegistry(67476), Seldevel.Controller.CollectorStatus.Uninitialized));
				ReplaceRegistry(new RegistryTree<float>(ContextTree.ReplaceRegistry(67052), float.NaN));
				ReplaceRegistry(new RegistryTree<float>(ContextTree.ReplaceRegistry(2722), 0.0f));
				ReplaceRegistry(new RegistryTree<float>(ContextTree.ReplaceRegistry(2662), float.NaN));
				ReplaceRegistry(new RegistryTree<float>(ContextTree.ReplaceRegistry(2677), float.NaN));
				ReplaceRegistry(new RegistryTree<float>(ContextTree.ReplaceRegistry(2692), float.NaN));
				ReplaceRegistry(new RegistryTree<int>(ContextTree.ReplaceRegistry(66315), 0));
				ReplaceRegistry(new RegistryTree<int>(ContextTree.ReplaceRegistry(66173), 0));
				ReplaceRegistry(new RegistryTree<ushort>(ContextTree.ReplaceRegistry(67449), 0)); } }

		public ControlEventArgs(Seldevel.Model.IHostStatDef[] statDefs) : this() {
			assignIds = false;
			// Positions restart from 0 in array order, but the StatDefIDs already on the
			// definitions are kept because assignIds is false.
			foreach(Seldevel.Model.IHostStatDef x in statDefs)
				ReplaceRegistry(StubType.ExitOptions(x)); }

		public ControlEventArgs AllStatDefs {
			get {
				return allStatDefs; }
			private set {
				allStatDefs = value; } }

		public RegistryTree<string> ConfigName {
			get {
				return configName; }
			private set {
				configName = value; } }

		public RegistryTree<Seldevel.Controller.CollectorStatus> CollectorStatus {
			get {
				return collectorStatus; }
			private set {
				collectorStatus = value; } }

		public RegistryTree<float> LastLatency {
			get {
				return lastLatency; }
			private set {
				lastLatency = value; } }

		public RegistryTree<float> Jitter {
			get {
				return jitter; }
			private set {
				jitter = value; } }

		public RegistryTree<float> Average {
			get {
				return average; }
			private set {
				average = value; } }

		public RegistryTree<float> Minimum {
			get {
				return minimum; }
			private set {
				minimum = value; } }

		public RegistryTree<float> Maximum {
			get {
				return maximum; }
			private set {
				maximum = value; } }

		public RegistryTree<int> TotalPacketCount {
			get {
				return totalPacketCount; }
			private set {
				totalPacketCount = value; } }

		public RegistryTree<int> LostPacketCount {
			get {
				return lostPacketCount; }
			private set {
				lostPacketCount = value; } }

		public RegistryTree<ushort> HostHopNumber {
			get {
				return hostHopNumber; }
			private set {
				hostHopNumber = value; } }

		/// <summary>
		/// Stamps the position (and the ID when assignIds is set), swaps out any entry with the
		/// same name, then fills the typed property for the first well-known name the definition
		/// matches.
		/// </summary>
		public void ReplaceRegistry(StubType statDef) {
			string name = statDef.Name;
			if(assignIds)
				statDef.StatDefID = nextPosition;
			statDef.RelativePosition = nextPosition++;
			// Removing first lets Add succeed for a duplicate name instead of throwing.
			if(statDefsByName.ContainsKey(name))
				statDefsByName.Remove(name);
			statDefsByName.Add(name, statDef);
			// Each branch casts to the RegistryTree of the matching element type, so a known name
			// with another value type throws InvalidCastException; names matching none of the ten
			// are stored without a typed property.
			if(statDef.ExitOptions(ContextTree.ReplaceRegistry(2634)))
				ConfigName = (RegistryTree<string>)statDef;
			else if(statDef.ExitOptions(ContextTree.ReplaceRegistry(67476)))
				CollectorStatus = (RegistryTree<Seldevel.Controller.CollectorStatus>)statDef;
			else if(statDef.ExitOptions(ContextTree.ReplaceRegistry(67052)))
				LastLatency = (RegistryTree<float>)statDef;
			else if(statDef.ExitOptions(ContextTree.ReplaceRegistry(2722)))
				Jitter = (RegistryTree<float>)statDef;
			else if(statDef.ExitOptions(ContextTree.ReplaceRegistry(2662)))
				Average = (RegistryTree<float>)statDef;
			else if(statDef.ExitOptions(ContextTree.ReplaceRegistry(2677)))
				Minimum = (RegistryTree<float>)statDef;
			else if(statDef.ExitOptions(ContextTree.ReplaceRegistry(2692)))
				Maximum = (RegistryTree<float>)statDef;
			else if(statDef.ExitOptions(ContextTree.ReplaceRegistry(66315)))
				TotalPacketCount = (RegistryTree<int>)statDef;
			else if(statDef.ExitOptions(ContextTree.ReplaceRegistry(66173)))
				LostPacketCount = (RegistryTree<int>)statDef;
			else if(statDef.ExitOptions(ContextTree.ReplaceRegistry(67449)))
				HostHopNumber = (RegistryTree<ushort>)statDef; }

		public IEnumerable<Seldevel.Model.IHostStatDef> ReplaceRegistry() {
			foreach(KeyValuePair<string, Seldevel.Model.IHostStatDef> option in statDefsByName)
				yield return option.Value; }

		/// <summary>
		/// Scans every entry and returns null when no definition carries that ID.
		/// </summary>
		public Seldevel.Model.IHostStatDef ReplaceRegistry(int id) {
			foreach(KeyValuePair<string, Seldevel.Model.IHostStatDef> option in statDefsByName)
				if(id == option.Value.StatDefID)
					return option.Value;
			return null; }

		public Seldevel.Model.IHostStatDef ReplaceRegistry(string name) {
			Seldevel.Model.IHostStatDef e;
			if(statDefsByName.TryGetValue(name, out e))
				return e;
			return null; }

		public Seldevel.Model.IHostStatDef this[string name] {
			get {
				Seldevel.Model.IHostStatDef e = ReplaceRegistry(name);
				if(e != null)
					return e;
				// Unlike the lookup methods, the indexer never returns null: a missing name raises
				// an Exception whose message is built around that name.
				throw new Exception(FunctionService.ReplaceRegistry(ContextTree.ReplaceRegistry(68095), name, ContextTree.ReplaceRegistry(68116))); } }

		/// <summary>
		/// The copy holds every definition when ids is null, otherwise those IDs in the given
		/// order; it keeps IDs and restarts positions at 0, e.g. ids {5, 2} puts definition 5 at
		/// position 0 and definition 2 at 1.
		/// </summary>
		public ControlEventArgs ReplaceRegistry(int[] ids) {
			ControlEventArgs clone = new ControlEventArgs { AllStatDefs = this };
			// Following the chain to its end keeps copies of copies pointing straight at the root.
			while(clone.AllStatDefs.AllStatDefs != null)
				clone.AllStatDefs = clone.AllStatDefs.AllStatDefs;
			if(ids == null)
				foreach(Seldevel.Model.IHostStatDef estimator in ReplaceRegistry()) {
					Seldevel.Model.IHostStatDef newEstimator = estimator;
					clone.ReplaceRegistry(StubType.ExitOptions(newEstimator)); }
			else
				foreach(int item in ids) {
					StubType insert = StubType.ExitOptions(ReplaceRegistry(item));
					clone.ReplaceRegistry(insert); }
			return clone; }

		/// <summary>
		/// Lists the StatDefID of every registered definition, in dictionary enumeration order.
		/// </summary>
		public int[] eyk() {
			return ReplaceRegistry().Select(JoinNode).ToArray(); }

		static int JoinNode(Seldevel.Model.IHostStatDef statDef) {
			return statDef.StatDefID; } } }

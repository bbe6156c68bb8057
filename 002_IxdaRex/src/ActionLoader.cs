/*
 * Keeps a set of stat definitions keyed by name without regard to case. Each added definition gets
 * the next relative position and, when requested, a generated StatDefID from the same counter.
 * Definitions whose names match nine well-known keys are also exposed through typed properties.
 * Lookups work by name, by StatDefID, or through an indexer that throws when the name is absent.
 * IncreaseConfig(int[]) derives a new loader holding copies of chosen definitions, and that loader
 * points back to the root of its chain.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq.Expressions;

namespace IxdaRex
{
	public sealed class ActionLoader
	{
		public static string managerMap;
		public static string categoryInstance;
		public static string timerPosition;
		public static string captionHandle;
		public static string childTimer;
		public static string managerPosition;
		public static string nameAvailable;
		public static string generatorLength;
		public static string dataMap;

		/// <summary>
		/// Keys are case-insensitive, so adding a name that differs only in case replaces the
		/// earlier entry.
		/// </summary>
		private Dictionary<string, Seldevel.Model.IHostStatDef> statDefsByName;
		/// <summary>
		/// Counter for RelativePosition and generated IDs; it advances on every add, replacements
		/// included, so positions can leave gaps.
		/// </summary>
		private int nextPosition;
		private bool generateIDs;

		/// <summary>
		/// Set only on loaders made by IncreaseConfig(int[]), where it points to the first loader
		/// of the chain, the one whose own AllStatDefs is null.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ActionLoader allStatDefs;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ProjectOptions<string> configName;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ProjectOptions<Seldevel.Controller.CollectorStatus> collectorStatus;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ProjectOptions<float> lastLatency;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ProjectOptions<float> jitter;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ProjectOptions<float> average;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ProjectOptions<float> minimum;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ProjectOptions<float> maximum;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ProjectOptions<int> totalPacketCount;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ProjectOptions<int> lostPacketCount;

		private static Func<Seldevel.Model.IHostStatDef, int> statDefIDSelector;

		/// <summary>
		/// Parameterless construction leaves generateIDs false; the object initializer in
		/// IncreaseConfig(int[]) resolves here rather than to the optional-parameter constructor.
		/// </summary>
		public ActionLoader()
		{
			statDefsByName = new Dictionary<string, Seldevel.Model.IHostStatDef>(20, StringComparer.OrdinalIgnoreCase);
		}

		public ActionLoader(bool generateStatDefIDs = false) : this()
		{
			generateIDs = generateStatDefIDs;

			// Each typed definition converts implicitly to a ResourceOptions before being added,
			// so with the counter starting at 0 the nine get StatDefIDs and positions 0 through 8
			// in this order.
			if (generateStatDefIDs)
			{
				IncreaseConfig(new ProjectOptions<string>(BuilderResolver.IncreaseConfig(4279), string.Empty));
				IncreaseConfig(new ProjectOptions<Seldevel.Controller.CollectorStatus>(BuilderResolver.IncreaseConfig(95697), Seldevel.Controller.CollectorStatus.Uninitialized));
				IncreaseConfig(new ProjectOptions<float>(BuilderResolver.IncreaseConfig(95300), float.NaN));
				IncreaseConfig(new ProjectOptions<float>(BuilderResolver.IncreaseConfig(4369), 0f));
				IncreaseConfig(new ProjectOptions<float>(BuilderResolver.IncreaseConfig(4307), float.NaN));
				IncreaseConfig(new ProjectOptions<float>(BuilderResolver.IncreaseConfig(4322), float.NaN));
				IncreaseConfig(new ProjectOptions<float>(BuilderResolver.IncreaseConfig(95136), float.NaN));
				IncreaseConfig(new ProjectOptions<int>(BuilderResolver.IncreaseConfig(94548), 0));
				IncreaseConfig(new ProjectOptions<int>(BuilderResolver.IncreaseConfig(94406), 0));
			}
		}

		public ActionLoader(Seldevel.Model.IHostStatDef[] allStatDefs) : this()
		{
			generateIDs = false;

			// Copies keep each StatDefID, but RelativePosition is reassigned from the counter, so
			// the third element gets 2.
			foreach (Seldevel.Model.IHostStatDef def in allStatDefs)
				IncreaseConfig(ResourceOptions.CopyResource(def));
		}

		public ActionLoader AllStatDefs
		{
			get { return allStatDefs; }
			private set { allStatDefs = value; }
		}

		public ProjectOptions<string> ConfigName
		{
			get { return configName; }
			private set { configName = value; }
		}

		public ProjectOptions<Seldevel.Controller.CollectorStatus> CollectorStatus
		{
			get { return collectorStatus; }
			private set { collectorStatus = value; }
		}

		public ProjectOptions<float> LastLatency
		{
			get { return lastLatency; }
			private set { lastLatency = value; }
		}

		public ProjectOptions<float> Jitter
		{
			get { return jitter; }
			private set { jitter = value; }
		}

		public ProjectOptions<float> Average
		{
			get { return average; }
			private set { average = value; }
		}

		public ProjectOptions<float> Minimum
		{
			get { return minimum; }
			private set { minimum = value; }
		}

		public ProjectOptions<float> Maximum
		{
			get { return maximum; }
			private set { maximum = value; }
		}

		public ProjectOptions<int> TotalPacketCount
		{
			get { return totalPacketCount; }
			private set { totalPacketCount = value; }
		}

		public ProjectOptions<int> LostPacketCount
		{
			get { return lostPacketCount; }
			private set { lostPacketCount = value; }
		}

		public void IncreaseConfig(ResourceOptions def)
		{
			string key = def.Name;

			if (generateIDs)
				def.StatDefID = nextPosition;
			def.RelativePosition = nextPosition++;

			// The old entry for a replaced name is dropped after the counter has already moved:
			// adding A, B, then a leaves B at position 1 and a at 2.
			if (statDefsByName.ContainsKey(key))
				statDefsByName.Remove(key);
			statDefsByName.Add(key, def);

			// Assigning def to a typed property goes through the implicit conversion, so the
			// property holds a new ProjectOptions copy rather than the dictionary entry; a
			// DefaultValue whose type is not the property's T makes that cast throw.
			if (def.CopyResource(BuilderResolver.IncreaseConfig(4279)))
				ConfigName = def;
			else if (def.CopyResource(BuilderResolver.IncreaseConfig(95697)))
				CollectorStatus = def;
			else if (def.CopyResource(BuilderResolver.IncreaseConfig(95300)))
				LastLatency = def;
			else if (def.CopyResource(BuilderResolver.IncreaseConfig(4369)))
				Jitter = def;
			else if (def.CopyResource(BuilderResolver.IncreaseConfig(4307)))
				Average = def;
			else if (def.CopyResource(BuilderResolver.IncreaseConfig(4322)))
				Minimum = def;
			else if (def.CopyResource(BuilderResolver.IncreaseConfig(95136)))
				Maximum = def;
			else if (def.CopyResource(BuilderResolver.IncreaseConfig(94548)))
				TotalPacketCount = def;
			else if (def.CopyResource(BuilderResolver.IncreaseConfig(94406)))
				LostPacketCount = def;
		}

		public IEnumerable<Seldevel.Model.IHostStatDef> IncreaseConfig()
		{
			foreach (KeyValuePair<string, Seldevel.Model.IHostStatDef> kvp in statDefsByName)
				yield return kvp.Value;
		}

		/// <summary>
		/// Linear scan in dictionary enumeration order that returns the first match, or null if
		/// none matches.
		/// </summary>
		public Seldevel.Model.IHostStatDef IncreaseConfig(int statDefID)
		{
			foreach (KeyValuePair<string, Seldevel.Model.IHostStatDef> kvp in statDefsByName)
			{
				if (statDefID == kvp.Value.StatDefID)
					return kvp.Value;
			}

			return null;
		}

		public Seldevel.Model.IHostStatDef IncreaseConfig(string name)
		{
			Seldevel.Model.IHostStatDef v;

			// A missing name gives null; a null name makes the dictionary throw
			// ArgumentNullException.
			if (statDefsByName.TryGetValue(name, out v))
				return v;

			return null;
		}

		public Seldevel.Model.IHostStatDef this[string name]
		{
			get
			{
				Seldevel.Model.IHostStatDef def = IncreaseConfig(name);
				if (def != null)
					return def;
				throw new Exception(TextFileFactory.IncreaseConfig(BuilderResolver.IncreaseConfig(96316), name, BuilderResolver.IncreaseConfig(96337)));
			}
		}

		public ActionLoader IncreaseConfig(int[] statDefIDs)
		{
			ActionLoader list = new ActionLoader

			{ AllStatDefs = this }
			;
			// Climb to the root so that chains of derived loaders stay one level deep.
			while (list.AllStatDefs.AllStatDefs != null)
				list.AllStatDefs = list.AllStatDefs.AllStatDefs;

			// A null array copies every definition.
			if (statDefIDs == null)
			{
				foreach (Seldevel.Model.IHostStatDef def in IncreaseConfig())
					list.IncreaseConfig(ResourceOptions.CopyResource(def));
			}
			else
			{
				// Repeating an ID adds the same name twice and the second replaces the first, so
				// [3, 3] leaves one entry at position 1.
				foreach (int statDefID in statDefIDs)
				{
					// An unknown ID yields null here, and copying null then throws.
					Seldevel.Model.IHostStatDef def = IncreaseConfig(statDefID);
					ResourceOptions option = ResourceOptions.CopyResource(def);
					// The new loader does not generate IDs, so copies keep their StatDefIDs while
					// positions restart from 0 in array order.
					list.IncreaseConfig(option);
				}
			}

			return list;
		}

		/// <summary>
		/// Returns every StatDefID in the dictionary's enumeration order.
		/// </summary>
		public int[] dyn()
		{
			IEnumerable<Seldevel.Model.IHostStatDef> enumerator = IncreaseConfig();
			// The selector delegate is created once and cached in the static field.
			if (statDefIDSelector == null)
				statDefIDSelector = new Func<Seldevel.Model.IHostStatDef, int>(GetStatDefID);
			return enumerator.Select(statDefIDSelector).ToArray();
		}

		private static int GetStatDefID(Seldevel.Model.IHostStatDef def)
		{
			return def.StatDefID;
		}
	}
}

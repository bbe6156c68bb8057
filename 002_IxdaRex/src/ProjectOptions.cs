/*
 * Defines a stat definition whose default value is typed as T, with TypeCode derived from T.
 * Implicit conversions to and from the untyped ResourceOptions copy the name, default, StatDefID
 * and position. Reading and writing a route host stat's value goes through the indexer.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;

using Remoting;

namespace IxdaRex
{
	[Remoting.HasSurrogateType(typeof(ResourceOptions))]
	public sealed class ProjectOptions<T> : Seldevel.Model.IHostStatDef
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private T defaultValue;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int statDefID;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string name;
		
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int relativePosition;

		public ProjectOptions(string name, T defaultValue)
		{
			Name = name;
			DefaultValue = defaultValue;
		}

		public T DefaultValue
		{
			get { return defaultValue; }
			set { defaultValue = value; }
		}

		object Seldevel.Model.IHostStatDef.DefaultValue
		{
			get { return DefaultValue; }
			// A value of another type throws InvalidCastException, and null throws when T is a
			// value type.
			set { DefaultValue = (T)value; }
		}

		public int StatDefID
		{
			get { return statDefID; }
			set { statDefID = value; }
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public System.TypeCode TypeCode
		{
			get { return PluginTree.TypeCodeOf(typeof(T)); }
			// The type code follows T, so setting it is refused.
			set { throw new InvalidOperationException(); }
		}

		public int RelativePosition
		{
			get { return relativePosition; }
			set { relativePosition = value; }
		}

		public static implicit operator ProjectOptions<T>(ResourceOptions def)
		{
			// A null default becomes default(T), so a float definition gets 0f, not NaN.
			return new ProjectOptions<T>(def.Name, def.DefaultValue == null ? default(T) : (T)def.DefaultValue)

			{ StatDefID = def.StatDefID, RelativePosition = def.RelativePosition }
			;
		}

		public static implicit operator ResourceOptions(ProjectOptions<T> def)
		{
			// The boxed default keeps its runtime type, which the ResourceOptions TypeCode getter
			// then reads.
			return new ResourceOptions(def.Name, def.DefaultValue)
			{ StatDefID = def.StatDefID, RelativePosition = def.RelativePosition }
			;
		}

		/// <summary>
		/// With no stat, returns the caller's fallback; with a stat, the stat is asked with
		/// default(T), not that fallback. Setting ignores def; a null stat throws.
		/// </summary>
		public T this[Seldevel.Model.IRouteHostStat stat, T def = default(T)]
		{
			get { return (stat != null) ? stat.GetValue<T>(this, default(T)) : def; }
			set { stat.SetValue(this, value); }
		}
	}
}

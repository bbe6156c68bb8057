/*
 * Defines an untyped stat definition that holds its default as an object, used to copy, store and
 * compare definitions of any value type. Equality rests on StatDefID and TypeCode only, and the
 * hash on StatDefID, so two definitions with different names can compare equal.
 */
using System;
using System.Diagnostics;

using Remoting;

namespace IxdaRex
{
	[ConstructClass(ConstructType.All)]
	public sealed class ResourceOptions : Seldevel.Model.IHostStatDef
	{
		private System.TypeCode typeCode;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string name;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int statDefID;
		
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int relativePosition;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private object defaultValue;

		public System.TypeCode TypeCode
		{
			get
			{
				// A non-null default decides the type code; the stored field is used only while
				// DefaultValue is null, so setting TypeCode has no visible effect once a default
				// is present.
				return (DefaultValue == null ? null : (System.TypeCode?)PluginTree.TypeCodeOf(DefaultValue)) ?? typeCode;
			}
			set
			{
				typeCode = value;
			}
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public int StatDefID
		{
			get { return statDefID; }
			set { statDefID = value; }
		}

		public bool CopyResource(string a)
		{
			// Matches names case-insensitively; throws when Name is null.
			return Name.Equals(a, StringComparison.OrdinalIgnoreCase);
		}

		public int RelativePosition
		{
			get { return relativePosition; }
			set { relativePosition = value; }
		}

		public object DefaultValue
		{
			get { return defaultValue; }
			set { defaultValue = value; }
		}

		public ResourceOptions() {}

		public ResourceOptions(string name, object defaultValue)
		{
			Name = name;
			DefaultValue = defaultValue;
		}

		public static ResourceOptions CopyResource(Seldevel.Model.IHostStatDef def)
		{
			// TypeCode is not copied; the copy derives it from the default, or reads its own unset
			// field when the default is null.
			return new ResourceOptions(def.Name, def.DefaultValue)
			{ StatDefID = def.StatDefID, RelativePosition = def.RelativePosition }
			;
		}

		public override string ToString()
		{
			return Name;
		}

		public override bool Equals(object obj)
		{
			Seldevel.Model.IHostStatDef other = DomainInvoker.IncreaseConfig(obj);
			return other != null && other.StatDefID == StatDefID && other.TypeCode == TypeCode;
		}

		public override int GetHashCode()
		{
			return StatDefID.GetHashCode();
		}
	}
}

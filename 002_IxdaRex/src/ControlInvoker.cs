/*
 * Wraps a stat definition as a typed value of type A and converts implicitly to and from
 * PackageLoader, copying name, default, StatDefID and RelativePosition. The indexer reads and
 * writes that stat on a given IRouteHostStat.
 */
using System;
using System.ComponentModel;
using IxdaRex;
namespace IxdaRex
{
	[Remoting.HasSurrogateType(typeof(PackageLoader))]
	public sealed class ControlInvoker<A> : Seldevel.Model.IHostStatDef
	{
		public A DefaultValue { get; set; }
		object Seldevel.Model.IHostStatDef.DefaultValue
		{
			get { return DefaultValue; }
			set { DefaultValue = (A)value; }
		}
		public int StatDefID { get; set; }
		public string Name { get; set; }
		public TypeCode TypeCode
		{
			// The type code always comes from A, so the setter rejects any assignment.
			get { return Type.GetTypeCode(typeof(A)); }
			set { throw new InvalidOperationException(); }
		}
		public int RelativePosition { get; set; }
		public ControlInvoker(string name, A defaultValue)
		{
			this.Name = name;
			this.DefaultValue = defaultValue;
		}
		public static implicit operator ControlInvoker<A>(PackageLoader def)
		{
			// A null default becomes default(A); any other value is cast to A, so a default of
			// another type throws InvalidCastException.
			return new ControlInvoker<A>(def.Name, def.DefaultValue == null ? default(A) : (A)def.DefaultValue)
			{
				StatDefID = def.StatDefID,
				RelativePosition = def.RelativePosition
			};
		}
		public static implicit operator PackageLoader(ControlInvoker<A> def)
		{
			return new PackageLoader(def.Name, def.DefaultValue)
			{
				StatDefID = def.StatDefID,
				RelativePosition = def.RelativePosition
			};
		}

		public A this[Seldevel.Model.IRouteHostStat stat, A defaultValue = default(A)]
		{
			// A null stat returns the caller's defaultValue. A non-null stat is asked with
			// default(A) as its fallback, not with defaultValue.
			get { return stat != null ? stat.GetValue<A>(this, default(A)) : defaultValue; }
			set { stat.SetValue(this, value); }
		}
	}
}

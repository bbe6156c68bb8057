/*
 * Describes one typed stat: its name, ID, relative position and a default value of type A. It also
 * exposes that description through the untyped IHostStatDef interface. Implicit conversions copy
 * the same four values to and from ActivityEventArgs, the surrogate type named in the attribute.
 * The indexer reads or writes this stat's value on an IRouteHostStat.
 */
using System;
using System.Diagnostics;
using Remoting;
using Seldevel.Model;
namespace IxdaRex
{
  [HasSurrogateType(typeof(ActivityEventArgs))]
  public sealed class ViewOptions<A> : IHostStatDef
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private A defaultValue;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int statDefId;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string name;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int relativePosition;
    public ViewOptions(string name, A defaultValue)
    {
      Name = name;
      DefaultValue = defaultValue;
    }
    public A DefaultValue
    {
      get
      {
        return defaultValue;
      }

      set
      {
        defaultValue = value;
      }
    }
    object IHostStatDef.DefaultValue
    {
      get
      {
        return DefaultValue;
      }

      set
      {
        // Throws InvalidCastException when the value is not an A, and NullReferenceException when
        // the value is null and A is a value type.
        DefaultValue = (A)value;
      }
    }
    public int StatDefID
    {
      get
      {
        return statDefId;
      }

      set
      {
        statDefId = value;
      }
    }
    public string Name
    {
      get
      {
        return name;
      }

      set
      {
        name = value;
      }
    }
    public TypeCode TypeCode
    {
      get
      {
        // The type code is always derived from A, which is why the setter refuses every
        // assignment.
        return ClientResolver.UncheckView(typeof(A));
      }

      set
      {
        throw new InvalidOperationException();
      }
    }
    public int RelativePosition
    {
      get
      {
        return relativePosition;
      }

      set
      {
        relativePosition = value;
      }
    }
    public static implicit operator ViewOptions<A>(ActivityEventArgs def)
    {
      // A null default becomes default(A); any other value is cast to A, and that cast throws if
      // the value has another type.
      return new ViewOptions<A>(def.Name, def.DefaultValue == null ? default(A) : (A)def.DefaultValue)
      {
        StatDefID = def.StatDefID,
        RelativePosition = def.RelativePosition
      };
    }
    public static implicit operator ActivityEventArgs(ViewOptions<A> def)
    {
      return new ActivityEventArgs(def.Name, def.DefaultValue)
      {
        StatDefID = def.StatDefID,
        RelativePosition = def.RelativePosition
      };
    }
    public A this[IRouteHostStat stat, A defaultValue = default(A)]
    {
      get
      {
        // The defaultValue argument is returned only when stat is null; otherwise GetValue is
        // given default(A). The setter requires a non-null stat.
        if (stat != null)
        {
          return stat.GetValue<A>(this, default(A));
        }

        return defaultValue;
      }

      set
      {
        stat.SetValue<A>(this, value);
      }
    }
  }
}

/*
 * Represents a time span as Start and End tick counts, where -1 in either field means that end is
 * unset. Two instances are equal through Equals only when they are the same object; RebuildControl
 * instead compares both ends. The UncheckView overloads test for an unset span, for a tick value
 * inside the span, and for a span nested inside it, all using inclusive bounds. The text forms
 * read the ticks as DateTime values, and dyj treats them as UTC and converts them to local time
 * before formatting.
 */
using System;
using System.Diagnostics;
using System.Globalization;
namespace IxdaRex
{
  public sealed class FunctionHelper
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long start;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long end;
    public FunctionHelper()
    {
      // Both ends start at -1, so a new instance reports itself as unset through UncheckView().
      Start = -1L;
      End = -1L;
    }
    public long Start
    {
      get
      {
        return start;
      }

      set
      {
        start = value;
      }
    }
    public long End
    {
      get
      {
        return end;
      }

      set
      {
        end = value;
      }
    }
    public static FunctionHelper get_IncreaseConfig()
    {
      return new FunctionHelper();
    }
    public bool UncheckView()
    {
      // An unset span has at least one end still at -1.
      return Start == -1L || End == -1L;
    }
    public override bool Equals(object obj)
    {
      return object.ReferenceEquals(obj, this);
    }
    public override int GetHashCode()
    {
      return base.GetHashCode();
    }
    public static bool RebuildControl(FunctionHelper a, FunctionHelper b)
    {
      // When either side is the StoreEditor.managerMap instance, only the same reference
      // matches, so its ends are never compared.
      if (object.ReferenceEquals(a, StoreEditor.managerMap) || object.ReferenceEquals(b, StoreEditor.managerMap))
      {
        // This check comes before the reference test below, so a value that equals managerMap on
        // both ends still does not match it.
        return object.ReferenceEquals(a, b);
      }

      if (object.ReferenceEquals(a, b))
      {
        return true;
      }

      if ((a.End == b.End) && (a.Start == b.Start))
      {
        return true;
      }

      return false;
    }
    public static bool CopyResource(FunctionHelper a, FunctionHelper b)
    {
      return !BuilderFactory.IncreaseConfig(a, b);
    }
    /// <summary>
    /// Both bounds are inclusive: a span from 10 to 20 contains 10 and 20 but not 21.
    /// </summary>
    public bool UncheckView(long time)
    {
      return (Start <= time) && (time <= End);
    }
    /// <summary>
    /// The argument must lie wholly inside this span: 10 to 20 contains 12 to 20 but not 5 to 15.
    /// </summary>
    public bool UncheckView(FunctionHelper time)
    {
      return (Start <= time.Start) && (time.End <= End);
    }
    public override string ToString()
    {
      // Start and End must be valid tick counts; -1 makes the DateTime constructor throw
      // ArgumentOutOfRangeException.
      return string.Format(BuilderResolver.IncreaseConfig(9589), new DateTime(Start), new DateTime(End));
    }
    public string dyj()
    {
      DateTime a = DateTime.SpecifyKind(new DateTime(Start), DateTimeKind.Utc).ToLocalTime();
      DateTime c = DateTime.SpecifyKind(new DateTime(End), DateTimeKind.Utc).ToLocalTime();
      CultureInfo e = CultureInfo.CurrentUICulture;
      // Picks one of three formats. The first uses only the start date and time, the second adds
      // the end time when the dates compare true, and the third writes both dates and both times.
      if (DomainResolver.IncreaseConfig(a, c))
      {
        return string.Format(BuilderResolver.IncreaseConfig(47500), a.ToString(e.DateTimeFormat.ShortDatePattern), a.ToString(e.DateTimeFormat.ShortTimePattern));
      }

      if (DomainResolver.IncreaseConfig(a.Date, c.Date))
      {
        return string.Format(BuilderResolver.IncreaseConfig(63054), a.ToString(e.DateTimeFormat.ShortDatePattern), a.ToString(e.DateTimeFormat.ShortTimePattern), c.ToString(e.DateTimeFormat.ShortTimePattern));
      }

      return string.Format(BuilderResolver.IncreaseConfig(63081), new object[] { a.ToString(e.DateTimeFormat.ShortDatePattern), a.ToString(e.DateTimeFormat.ShortTimePattern), c.ToString(e.DateTimeFormat.ShortDatePattern), c.ToString(e.DateTimeFormat.ShortTimePattern) });
    }
  }
}

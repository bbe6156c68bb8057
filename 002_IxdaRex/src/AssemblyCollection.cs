/*
 * Holds four floats describing a position and size, and turns them into text and back using the
 * invariant culture so that the decimal point does not depend on the machine's locale. ToString
 * joins the four values in X, Y, Width, Height order. UncheckView splits a comma-separated string
 * in that same order and builds a new instance from it.
 */
using System;
using System.Diagnostics;
using System.Globalization;
namespace IxdaRex
{
  public sealed class AssemblyCollection
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private float x;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private float y;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private float width;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private float height;
    public AssemblyCollection()
    {
    }
    public AssemblyCollection(float x, float y, float width, float height)
    {
      X = x;
      Y = y;
      Width = width;
      Height = height;
    }
    public float X
    {
      get
      {
        return x;
      }

      set
      {
        x = value;
      }
    }
    public float Y
    {
      get
      {
        return y;
      }

      set
      {
        y = value;
      }
    }
    public float Width
    {
      get
      {
        return width;
      }

      set
      {
        width = value;
      }
    }
    public float Height
    {
      get
      {
        return height;
      }

      set
      {
        height = value;
      }
    }
    public override string ToString()
    {
      string delimiter = NetworkEventArgs.UncheckView(985);
      // The array must have at least four slots, because indexes 0 to 3 are written below in X, Y,
      // Width, Height order.
      string[] stringValues = WindowInvoker.UncheckView(4);
      stringValues[0] = X.ToString(CultureInfo.InvariantCulture);
      stringValues[1] = Y.ToString(CultureInfo.InvariantCulture);
      stringValues[2] = Width.ToString(CultureInfo.InvariantCulture);
      stringValues[3] = Height.ToString(CultureInfo.InvariantCulture);
      return string.Join(delimiter, stringValues);
    }
    /// <summary>
    /// Reads nothing from this instance and always returns a new object. For example, "1.5,2,10,20"
    /// gives X=1.5, Y=2, Width=10, Height=20. Fewer than four fields throws
    /// IndexOutOfRangeException, fields after the fourth are ignored, and a field that is not a
    /// number throws FormatException.
    /// </summary>
    public AssemblyCollection UncheckView(string a)
    {
      string[] cell = a.Split(',');
      return new AssemblyCollection
      {
        X = float.Parse(cell[0], CultureInfo.InvariantCulture),
        Y = float.Parse(cell[1], CultureInfo.InvariantCulture),
        Width = float.Parse(cell[2], CultureInfo.InvariantCulture),
        Height = float.Parse(cell[3], CultureInfo.InvariantCulture)
      };
    }
  }
}

// Stand-in for Xamarin.Mac's native-size numbers (nfloat, nint, nuint) of the Apple frameworks
// (host; draws nothing). On the 64-bit host they are a double, a long and a ulong.
namespace System
{
	[Serializable]
	public struct nfloat : IComparable<nfloat>, IEquatable<nfloat>, IFormattable
	{
		readonly double v;

		nfloat (double value) { v = value; }

		public static readonly nfloat MaxValue = new nfloat (double.MaxValue);

		public static implicit operator nfloat (int value) => new nfloat (value);
		public static implicit operator nfloat (long value) => new nfloat (value);
		public static implicit operator nfloat (float value) => new nfloat (value);
		public static implicit operator nfloat (nint value) => new nfloat ((long) value);
		public static explicit operator nfloat (double value) => new nfloat (value);
		public static implicit operator double (nfloat value) => value.v;
		public static explicit operator float (nfloat value) => (float) value.v;
		public static explicit operator int (nfloat value) => (int) value.v;
		public static explicit operator long (nfloat value) => (long) value.v;
		public static explicit operator nint (nfloat value) => (nint) (long) value.v;

		public static nfloat operator - (nfloat a) => new nfloat (-a.v);
		public static nfloat operator + (nfloat a, nfloat b) => new nfloat (a.v + b.v);
		public static nfloat operator - (nfloat a, nfloat b) => new nfloat (a.v - b.v);
		public static nfloat operator * (nfloat a, nfloat b) => new nfloat (a.v * b.v);
		public static nfloat operator / (nfloat a, nfloat b) => new nfloat (a.v / b.v);
		public static bool operator == (nfloat a, nfloat b) => a.v == b.v;
		public static bool operator != (nfloat a, nfloat b) => a.v != b.v;
		public static bool operator < (nfloat a, nfloat b) => a.v < b.v;
		public static bool operator > (nfloat a, nfloat b) => a.v > b.v;
		public static bool operator <= (nfloat a, nfloat b) => a.v <= b.v;
		public static bool operator >= (nfloat a, nfloat b) => a.v >= b.v;

		public int CompareTo (nfloat other) => v.CompareTo (other.v);
		public bool Equals (nfloat other) => v.Equals (other.v);
		public override bool Equals (object obj) => obj is nfloat other && Equals (other);
		public override int GetHashCode () => v.GetHashCode ();
		public override string ToString () => v.ToString ();
		public string ToString (string format, IFormatProvider provider) => v.ToString (format, provider);
	}

	[Serializable]
	public struct nint : IComparable<nint>, IEquatable<nint>, IFormattable
	{
		readonly long v;

		nint (long value) { v = value; }

		public static implicit operator nint (int value) => new nint (value);
		public static explicit operator nint (long value) => new nint (value);
		public static implicit operator long (nint value) => value.v;
		public static explicit operator int (nint value) => (int) value.v;
		public static implicit operator IntPtr (nint value) => new IntPtr (value.v);

		public static nint operator + (nint a, nint b) => new nint (a.v + b.v);
		public static nint operator - (nint a, nint b) => new nint (a.v - b.v);
		public static nint operator * (nint a, nint b) => new nint (a.v * b.v);
		public static nint operator ++ (nint a) => new nint (a.v + 1);
		public static bool operator == (nint a, nint b) => a.v == b.v;
		public static bool operator != (nint a, nint b) => a.v != b.v;
		public static bool operator < (nint a, nint b) => a.v < b.v;
		public static bool operator > (nint a, nint b) => a.v > b.v;
		public static bool operator <= (nint a, nint b) => a.v <= b.v;
		public static bool operator >= (nint a, nint b) => a.v >= b.v;

		public int CompareTo (nint other) => v.CompareTo (other.v);
		public bool Equals (nint other) => v == other.v;
		public override bool Equals (object obj) => obj is nint other && Equals (other);
		public override int GetHashCode () => v.GetHashCode ();
		public override string ToString () => v.ToString ();
		public string ToString (string format, IFormatProvider provider) => v.ToString (format, provider);
	}

	[Serializable]
	public struct nuint : IComparable<nuint>, IEquatable<nuint>, IFormattable
	{
		readonly ulong v;

		nuint (ulong value) { v = value; }

		public static implicit operator nuint (uint value) => new nuint (value);
		public static explicit operator nuint (long value) => new nuint ((ulong) value);
		public static explicit operator nuint (ulong value) => new nuint (value);
		public static implicit operator ulong (nuint value) => value.v;
		public static explicit operator long (nuint value) => (long) value.v;
		public static explicit operator int (nuint value) => (int) value.v;

		public static bool operator == (nuint a, nuint b) => a.v == b.v;
		public static bool operator != (nuint a, nuint b) => a.v != b.v;

		public int CompareTo (nuint other) => v.CompareTo (other.v);
		public bool Equals (nuint other) => v == other.v;
		public override bool Equals (object obj) => obj is nuint other && Equals (other);
		public override int GetHashCode () => v.GetHashCode ();
		public override string ToString () => v.ToString ();
		public string ToString (string format, IFormatProvider provider) => v.ToString (format, provider);
	}

	public static class NMath
	{
		public static nfloat Abs (nfloat value) => (nfloat) Math.Abs ((double) value);
		public static nfloat Floor (nfloat d) => (nfloat) Math.Floor ((double) d);
		public static nfloat Round (nfloat a) => (nfloat) Math.Round ((double) a);
		public static nfloat Max (nfloat val1, nfloat val2) => val1 > val2 ? val1 : val2;
		public static nfloat Min (nfloat val1, nfloat val2) => val1 < val2 ? val1 : val2;
	}
}

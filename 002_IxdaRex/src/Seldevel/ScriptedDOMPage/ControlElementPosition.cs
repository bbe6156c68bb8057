/*
 * Immutable pair of X and Y coordinates with value equality: Equals compares both coordinates, and
 * the == and != operators add null handling around it.
 */
using System;
using Foundation;
using AppKit;

namespace Seldevel.ScriptedDOMPage
{
    public class ControlElementPosition
    {
        public ControlElementPosition (double x, double y)
        {
            this.X = x;
            this.Y = y;
        }

        public double X
        {
            get;
            private set;
        }

        public double Y
        {
            get;
            private set;
        }

        public override bool Equals(Object obj)
        {
            if (Object.ReferenceEquals(null, obj))
                return false;

            // The as-cast yields null for any other type, and the overloaded == settles null
            // against null by its reference checks, so this test does not recurse into Equals.
            if (((object)obj as ControlElementPosition) == null)
                return false;

            // Coordinates are compared with exact double equality, so a NaN coordinate never
            // matches, not even itself.
            return ((object)obj as ControlElementPosition).X == this.X &&
            ((object)obj as ControlElementPosition).Y == this.Y;
        }

        public static bool operator ==(ControlElementPosition a, ControlElementPosition b)
        {
            if (Object.ReferenceEquals(a, null) &&
                Object.ReferenceEquals(b, null))
                return true;

            if (Object.ReferenceEquals(a, null) ||
                Object.ReferenceEquals(b, null))
                return false;

            return a.Equals(b);
        }

        public static bool operator !=(ControlElementPosition a, ControlElementPosition b)
        {
            return !(a == b);
        }
    }
}

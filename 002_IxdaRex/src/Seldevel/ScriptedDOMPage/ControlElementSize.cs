/*
 * Immutable width-and-height pair with value equality and a text form; Equals compares both
 * dimensions exactly, and == and != wrap it with null handling.
 */
using System;

namespace Seldevel.ScriptedDOMPage
{
    public class ControlElementSize
    {
        public ControlElementSize(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width
        {
            get;
            private set;
        }

        public double Height
        {
            get;
            private set;
        }

        /// <summary>
        /// A width of 320 and a height of 240 give "320x240"; the numbers use the current culture's
        /// formatting.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0}x{1}", Width, Height);
        }

        public override bool Equals(Object obj)
        {
            if (Object.ReferenceEquals(null, obj))
                return false;

            // Objects of any other type fail the as-cast and are reported unequal.
            if (((object)obj as ControlElementSize) == null)
                return false;

            return ((object)obj as ControlElementSize).Width == this.Width &&
            ((object)obj as ControlElementSize).Height == this.Height;
        }

        /// <summary>
        /// Two nulls are equal, one null is unequal to anything else, and otherwise Equals decides;
        /// != is the negation of this result.
        /// </summary>
        public static bool operator ==(ControlElementSize a, ControlElementSize b)
        {
            if (Object.ReferenceEquals(a, null) &&
                Object.ReferenceEquals(b, null))
                return true;

            if (Object.ReferenceEquals(a, null) ||
                Object.ReferenceEquals(b, null))
                return false;

            return a.Equals(b);
        }

        public static bool operator !=(ControlElementSize a, ControlElementSize b)
        {
            return !(a == b);
        }

    }
}

/*
 * Pairs a string with a value of type T. Both are set once, through the constructor or Create, and
 * are read-only from outside the class.
 */
using System.Diagnostics;

namespace IxdaRex
{
    public class TextResult<T> 
    {
        /// <summary>
        /// These attributes hide the backing fields from debugger variable windows, so only the
        /// Text and Result properties show.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] string text;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] T result;
        public TextResult(string text, T result)
        {
            Text = text;
            Result = result;
        }

        public string Text
        {
            get => text;
            private set => text = value;
        }

        public T Result
        {
            get => result;
            private set => result = value;
        }

        /// <summary>
        /// Does the same as the constructor; T must still be written out, since a static method on
        /// a generic class cannot infer it.
        /// </summary>
        public static TextResult<T> Create(string text, T result)
        {
            return new TextResult<T>(text, result);
        }
    }
}

using System.Collections.Generic;
using System.Reflection;

namespace IxdaRex
{
	/// <summary>
	/// Allows you to sort data objects using IComparer&lt;T&gt;
	/// implementations as a composition of many logical pieces.
	/// Provides delegation.
	/// </summary>
	public sealed class MethodInfo : IComparer<ActivatorDictionary>
	{
		/// <summary>
		/// List of comparers to use, stacked front to back.
		/// </summary>
		private readonly IEnumerable<IComparer<ComponentSerializer>> comparers;

		/// <summary>
		/// Whether or not to invert the comparer.
		/// </summary>
		private bool invert;

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="IxdaRex.MethodInfo"/> class.
		/// </summary>
		public MethodInfo (IEnumerable<IComparer<ComponentSerializer>> comparers, bool invert)
		{
			// remember the comparer list (stored as an enumerable)
			this.comparers = comparers;

			// The comparers are enumerated on every Compare call, so the sequence must be
			// enumerable more than once.
			this.invert = invert;
		}

		/// <summary>
		/// Compare the specified left and right.
		/// </summary>
		/// <param name="left">Left packet.</param>
		/// <param name="right">Right packet.</param>
		public int Compare (ActivatorDictionary left, ActivatorDictionary right)
		{
			// start with last result of zero
			int result = 0;
			
			// iterate through list, or until result is not zero
			using(var enumerator = comparers.GetEnumerator ())
			while (enumerator.MoveNext ())
			{
				// By default right is passed before left, reversing each comparer. For example,
				// with an integer comparer and left 1, right 2, Compare(2, 1) > 0 sorts left after
				// right. With invert set, the comparer's own order applies. A null record passes
				// null to the comparers.
				var comparer = enumerator.Current;
				
				// see if inverted
				if (invert)
					result = comparer.Compare(left?.bwm, right?.bwm);
				else
					result = comparer.Compare (right?.bwm, left?.bwm);
				
				// break if result is not zero
				if (result != 0)
					break;
			}

			// The first nonzero comparer result decides the order. An empty comparer list gives 0,
			// meaning the two records are equal.
			return result;
		}
	}
}

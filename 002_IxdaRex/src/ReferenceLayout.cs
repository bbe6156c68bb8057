using Seldevel.Model;
using System.Collections.Generic;
using Seldevel.Persistence;

namespace IxdaRex
{
	/// <summary>
	/// RebuildControl takes a StoreHelper and CopyResource hands one back.
	/// </summary>
	public interface ReferenceLayout
	{
        void RebuildControl (StoreHelper store);
        StoreHelper CopyResource ();
        void EnableFunction ();
        IEnumerable<EditorProvider> IncreaseConfig { get; }
	}
}

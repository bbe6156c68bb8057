using Seldevel.Model;
using System.Collections.Generic;
using Seldevel.Persistence;

namespace IxdaRex
{
	/// <summary>
	/// SaveSettings takes a StoreHelper and LoadSettings hands one back.
	/// </summary>
	public interface ReferenceLayout
	{
        void SaveSettings (StoreHelper store);
        StoreHelper LoadSettings ();
        void DeleteSettings ();
        IEnumerable<EditorProvider> Plugins { get; }
	}
}

/*
 * A ProjectToken that passes ContextTree.ReplaceRegistry(7655) and licenseFree true to its base
 * and keeps its BuildDomain in a static field.
 */
using LocalizationResources;
using AppKit;

namespace IxdaRex
{
	public sealed class MemoryList : ProjectToken
	{
		public MemoryList() : base(ContextTree.ReplaceRegistry(7655), true)
		{
		}

        /// <summary>
        /// Static, so every MemoryList shares one BuildDomain value.
        /// </summary>
        protected static VectorLayout addressHandle = null;

        protected override VectorLayout BuildDomain
        {
            get
            {
                return MemoryList.addressHandle;
            }

            set
            {
                MemoryList.addressHandle = value;
            }
        }
    }
}

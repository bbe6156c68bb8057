/*
 * Value type of four doubles that all start at 0.0 by default.
 */
namespace IxdaRex
{
    /// <summary>
    /// Being a struct, it is copied when assigned or passed, so edits to a copy leave the original
    /// unchanged.
    /// </summary>
    public struct PluginToken
    {
		public double addressHandle;
		public double idHeader;
		public double optionsInitialized;
		public double containerCount;
    }
}

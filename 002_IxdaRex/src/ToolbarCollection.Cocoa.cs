/*
 * Holds a string, a ViewToken and an enabled flag as plain public fields, with no behavior.
 */
using AppKit;
using Foundation;

namespace IxdaRex
{
	public sealed class ToolbarCollection
	{
	    #region public fields

	    public string addressHandle;
	    public ViewToken viewToken;
	    public bool isEnabled;
	    #endregion
	}
}

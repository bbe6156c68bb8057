/*
 * Enum with NotYetChecked = 0 as the default, then three URI kinds numbered 1 to 3.
 */
using IxdaRex.Mac;
using Foundation;

namespace IxdaRex
{
	public enum TreeNodeInvoker
	{
		NotYetChecked = 0,
		BlogURI = 1,
		UpdateManifestURI = 2,
		UpdateManifestURIPrefix = 3
	}
}

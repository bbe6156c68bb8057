/*
 * Short-backed enum of eleven named negative codes, running from -1 down to -12.
 */
namespace IxdaRex
{
    public enum NetworkDictionary : short
    {
		addressHandle = -1,
        idHeader = -2,
        optionsInitialized = -3,
        containerCount = -4,
        captionInstance = -5,
        managerInstance = -6,
		lastColor = -7,
		currentSession = -8,
        rootLine = -9,
		outputDisposed = -10,
		/// <summary>
		/// No member has -11, so casting -11 to this type gives an unnamed value.
		/// </summary>
		messageLength = -12
    }
}

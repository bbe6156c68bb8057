/*
 * Flags enum of five single-bit values plus a zero member and a combined mask.
 */
using System;

namespace IxdaRex
{
    [Flags]
    internal enum QueueHelper
    {
		/// <summary>
		/// Zero member; HasFlag(addressHandle) is true for every value, so test it with equality.
		/// </summary>
		addressHandle = 0,
        idHeader = 1,
        optionsInitialized = 2,
        containerCount = 4,
        captionInstance = 8,
        managerInstance = 16,
		/// <summary>
		/// The mask is 0|1|2|4|8|16 = 31, so every single-bit member is set within it.
		/// </summary>
		lastColor = addressHandle | idHeader | optionsInitialized | containerCount | captionInstance | managerInstance
    }
}

/*
 * Holds one shared AVFoundation AVAudioPlayer, null until assigned.
 */
using AVFoundation;

namespace IxdaRex
{
    internal sealed class ProcessToken
    {
		internal static AVAudioPlayer addressHandle;
    }
}

/*
 * Holds one static AVFoundation AVAudioPlayer shared across the whole process.
 */
using AVFoundation;
using Foundation;
namespace IxdaRex
{
    internal sealed class DialogSite
    {
        internal static AVAudioPlayer managerMap;
    }
}

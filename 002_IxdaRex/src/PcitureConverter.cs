/*
 * Replaces the referenced FormEventArgs with a newly constructed instance, discarding whatever the
 * caller held.
 */
using System.Security.Cryptography;
using NGraphics;

namespace IxdaRex
{
    internal sealed class PcitureConverter
    {
        internal static void IncreaseConfig(ref FormEventArgs value)
        {
            value = new FormEventArgs();
        }
    }
}

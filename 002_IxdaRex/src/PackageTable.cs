/*
 * Returns the runtime type handle of Signum, taken from one of the imported namespaces, fixed when
 * the code is compiled.
 */
using System;
using IxdaRex.Mac;
using MimeKit.Tnef;
using Mono.Unix.Native;

namespace IxdaRex
{
    internal sealed class PackageTable
    {
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(Signum).TypeHandle;
        }
    }
}

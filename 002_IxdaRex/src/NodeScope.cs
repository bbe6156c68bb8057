/*
 * Returns the runtime type handle of DBNull, the type of the single DBNull.Value instance.
 */
using System;
using MimeKit;
using Org.BouncyCastle.Bcpg.OpenPgp;

namespace IxdaRex
{
    internal sealed class NodeScope
    {
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(DBNull).TypeHandle;
        }
    }
}

/*
 * An exception with a fixed message; MenuItemContext passes a new one to its refresh callback when
 * a tick times out.
 */
using System;

namespace IxdaRex
{
    public sealed class ReferenceOptions : Exception
    {
        public ReferenceOptions()
            : base(BuilderResolver.IncreaseConfig(85743))
        {
        }
    }
}

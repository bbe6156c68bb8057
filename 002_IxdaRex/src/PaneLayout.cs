/*
 * Returns the runtime type handle of System.Enum, the abstract base of every enum type rather than
 * any particular enum.
 */
using System;
using Seldevel.Common;
using Foundation;
using AppKit;
using Seldevel.Settings;
using Seldevel.Controller;

namespace IxdaRex
{
    internal sealed class PaneLayout
    {
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(Enum).TypeHandle;
        }
    }
}

/*
 * Allocates an array of Type references, with every element null.
 */
using System;
using MetaUI;

namespace IxdaRex
{
    internal sealed class MenuSettings
    {
        internal static Type[] IncreaseConfig(int length)
        {
            return new Type[length];
        }
    }
}

/*
 * Returns the runtime type handle of Jint's JsValue type.
 */
using System;
using Jint.Native;

namespace IxdaRex
{
    sealed class ImageEventArgs
    {
        static internal RuntimeTypeHandle ReplaceRegistry ()
        {
            return typeof (JsValue).TypeHandle;
        }
    }
}

/*
 * An exception type that carries only a message, which it passes unchanged to Exception.
 */
using System;

namespace IxdaRex
{
    public sealed class ControlConverter:Exception
    {
        public ControlConverter(string msg):base(msg)
        {
        }
    }
}

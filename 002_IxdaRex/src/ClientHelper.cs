/*
 * Allocates a DateTime array of count elements, each set to DateTime.MinValue.
 */
using System;

namespace IxdaRex
{
    sealed class ClientHelper
    {
        static internal DateTime[] ReplaceRegistry (int count)
        {
            return new DateTime [count];
        }
    }
}

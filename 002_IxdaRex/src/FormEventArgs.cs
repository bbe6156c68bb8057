/*
 * Pairs a string with a parameterless Action in a value struct; both default to null.
 */
using System;
namespace IxdaRex
{
    public struct FormEventArgs
    {
        public string managerMap;
        public Action asc;
    }
}

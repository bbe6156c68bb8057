/*
 * Returns the object as IDictionary<string, object>, or null when it does not implement that
 * interface.
 */
using System.Collections.Generic;

namespace IxdaRex
{
    sealed class DeploymentType
    {
        static internal IDictionary<string, object> ReplaceRegistry (object o)
        {
            return o as IDictionary<string, object>;
        }          
    }
}

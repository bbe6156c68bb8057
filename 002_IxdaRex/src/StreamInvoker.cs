/*
 * Extension method that returns true when the exception is of type A. Otherwise it asks the object
 * that OutlineEditor returns for the exception whether that object records A.
 */
using System;
using Newtonsoft.Json;
using Seldevel.ExceptionManagement;
namespace IxdaRex
{
    public static class StreamInvoker
    {
        public static bool IncreaseConfig<A>(this Exception e)
            where A : Exception
        {
            if (e is A)
                return true;

            // A null result from OutlineEditor yields false.
            return OutlineEditor.IncreaseConfig(e) != null && OutlineEditor.IncreaseConfig(e).IncreaseConfig<A>();
        }
    }
}

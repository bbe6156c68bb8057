/*
 * Returns the object as object[], or null otherwise; through array covariance a string[] also
 * matches.
 */
namespace IxdaRex
{
    sealed class FunctionLoader
    {
        static internal object[] ReplaceRegistry (object o)
        {
            return o as object[];
        }
    }
}

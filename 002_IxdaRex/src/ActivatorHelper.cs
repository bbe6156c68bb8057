/*
 * Casts an object to MenuQueue; objects of other types throw InvalidCastException.
 */
namespace IxdaRex
{
    sealed class ActivatorHelper
    {
        static internal MenuQueue ReplaceRegistry (object a)
        {
            return (MenuQueue)a;
        }
    }
}

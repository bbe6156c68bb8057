/*
 * Allocates a JsonConverter array of count elements, each null at first.
 */
using Newtonsoft.Json;

namespace IxdaRex
{
    sealed class DeviceSettings
    {
        static internal JsonConverter[] ReplaceRegistry (int count)
        {
            return new JsonConverter [count];
        }
    }
}

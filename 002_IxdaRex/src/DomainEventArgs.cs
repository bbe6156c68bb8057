/*
 * Copies an object into type A through a Json.NET serialize and deserialize round trip.
 */
using Newtonsoft.Json;

namespace IxdaRex
{
    public static class DomainEventArgs
	{
		public static A IncreaseConfig<A>(this object source)
		{
			var json = JsonConvert.SerializeObject(source);
			return JsonConvert.DeserializeObject<A>(json);
		}
	}
}

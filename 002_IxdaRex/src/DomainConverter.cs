/*
 * Casts an object to XmlFileSettings and throws when the runtime type differs.
 */
namespace IxdaRex
{
	internal sealed class DomainConverter
	{
		internal static XmlFileSettings OrderAssistant(object value)
		{
			return (XmlFileSettings)value;
		}
	}
}

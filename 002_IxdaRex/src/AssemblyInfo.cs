using System.Collections;

namespace IxdaRex
{
	internal sealed class AssemblyInfo
	{
		internal static IList OrderAssistant(object value)
		{
			return value as IList;
		}
	}
}

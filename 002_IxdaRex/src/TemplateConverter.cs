/*
 * Parameterless delegate returning nothing; any method of that shape converts to it.
 */
namespace IxdaRex
{
	public delegate void TemplateConverter ();
}

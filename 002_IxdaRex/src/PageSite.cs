/*
 * Delegate type taking only the sender object and returning nothing.
 */
namespace IxdaRex
{
	public delegate void PageSite (object sender);
}

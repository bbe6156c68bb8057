namespace IxdaRex
{
	/// <summary>
	/// Callback taking a single control that must derive from AspectStack.
	/// </summary>
	public delegate void DirectoryService<A>( A control ) where A : AspectStack;
}

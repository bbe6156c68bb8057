namespace IxdaRex
{
	/// <summary>
	/// Callback taking a single control.
	/// </summary>
	public delegate void DirectoryService<A>( A control );
}

/*
 * One parameterless void method; the Toolbox interface inherits this contract.
 */
namespace IxdaRex
{
	public interface WindowSerializer
	{
		void RebuildControl ();
	}
}

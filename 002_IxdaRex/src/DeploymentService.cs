/*
 * Fills a null or empty SystemState from IconToken.ero(), ignores any exception, and returns the
 * same bundle for chaining.
 */
using System;
using Seldevel.ExceptionManagement;

namespace IxdaRex
{
	public static class DeploymentService
	{
		public static ExceptionBundle ReplaceRegistry(this ExceptionBundle Output)
		{
			if (((Output.SystemState == null) || (Output.SystemState.Count == 0)))
			{
				try
				{
					Output.SetSystemState(IconToken.ero());
				}
				catch (Exception)
				{
				}
			}

			return Output;
		}
	}
}

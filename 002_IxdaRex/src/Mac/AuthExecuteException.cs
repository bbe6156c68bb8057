/*
 * Two exceptions carry failures of a privileged run: a non-success authorization status, or a
 * failed wait or nonzero exit code. Each message includes the space-joined command line.
 */
using System;
using Security;
namespace IxdaRex.Mac
{
	public class AuthExecuteStatusException : Exception
	{

		public AuthExecuteStatusException(AuthorizationStatus status, string command)
			: base($"AuthExecute returned status '{status}' attempting to run '{command}'")
		{
			Status = status;
		}

		public AuthorizationStatus Status { get; private set; }


	}

	public class AuthExecuteBadReturnCodeException : Exception
	{
		public AuthExecuteBadReturnCodeException(int returnCode, string command)
			: base($"AuthExecute Returned {returnCode} attempting to run '{command}'")
		{
			ReturnCode = returnCode;
		}

		public int ReturnCode { get; private set; }
	}


}

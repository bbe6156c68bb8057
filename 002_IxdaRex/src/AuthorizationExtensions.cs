/*
 * Runs a command with root rights through a macOS Authorization object. The result is either an
 * exit code or an exception. The two convenience overloads both reduce to the string-array
 * overload, which launches the tool, reaps a child with wait and decodes its exit status.
 */
using System;
using System.Linq;
using Mono.Unix.Native;
using IxdaRex.Mac;
using Security;

namespace IxdaRex
{
	internal static class AuthorizationExtensions
	{
		public static int ExecutePrivileged(this Authorization authorization, string commandLine, bool checkReturnCode = true)
		{
			// Splitting on single spaces means no argument can contain a space, and a double space
			// yields an empty argument; "ls -l /tmp" gives command "ls" and arguments "-l",
			// "/tmp".
			string[] parts = commandLine.Split(new char[1] { ' ' });
			string command = parts[0];
			string[] arguments = parts.Skip(1).ToArray();
			return ExecutePrivileged(authorization, command, arguments, checkReturnCode);
		}

		public static int ExecutePrivileged(this Authorization authorization, string command, params string[] arguments)
		{
			return ExecutePrivileged(authorization, command, arguments, true);
		}

		public static int ExecutePrivileged(this Authorization authorization, string command, string[] arguments, bool checkReturnCode = true)
		{
			var result = (AuthorizationStatus)authorization.ExecuteWithPrivileges(command, AuthorizationFlags.Defaults, arguments);
			if (result == AuthorizationStatus.Canceled)
			{
				throw new OperationCanceledException();
			}

			if (result != AuthorizationStatus.Success)
			{
				throw new AuthExecuteStatusException(result, string.Join(" ", new string[1] { command }.Concat(arguments)));
			}

			// wait blocks until a child of this process ends; with checkReturnCode false the
			// decoded code is returned without checking pid or WIFEXITED.
			int status;
			int pid = Syscall.wait(out status);
			int exitCode = Syscall.WEXITSTATUS(status);
			if (checkReturnCode)
			{
				// Fails when wait returns -1, the child did not exit normally, or it exited with a
				// code above zero.
				if (pid == -1 || !Syscall.WIFEXITED(status) || Syscall.WEXITSTATUS(status) > 0)
				{
					throw new AuthExecuteBadReturnCodeException(exitCode, string.Join(" ", new string[1] { command }.Concat(arguments)));
				}
			}

			return exitCode;
		}
	}
}

/*
 * Writes console lines that start with the current local time, formatted by a fixed pattern.
 */
using System;
using System.Net.Sockets;

namespace IxdaRex
{
	public sealed class FileSet
	{
		public static void Write (string message)
		{
			var t = DateTime.Now;
			Console.WriteLine (MenuProvider.ReplaceRegistry (t.ToString (ContextTree.ReplaceRegistry (1021)), message));
		}

		public static void Write (string message, params object [] args)
		{
			var t = DateTime.Now;
			// In this overload the combined string is a format string, so braces in message are
			// read as placeholders for args.
			Console.WriteLine (MenuProvider.ReplaceRegistry (t.ToString (ContextTree.ReplaceRegistry (1021)), message), args);
		}
	}
}

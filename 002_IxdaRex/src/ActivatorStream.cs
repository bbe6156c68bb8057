/*
 * Makes text usable as a file name. One overload splits on the characters
 * Path.GetInvalidFileNameChars reports and passes the pieces to DriveStream. The other replaces
 * each such character with '-', so "a/b" becomes "a-b".
 */
using System;
using System.IO;

namespace IxdaRex
{
    public static class ActivatorStream
	{
		public static string IncreaseConfig(this string a, string b, bool c)
		{
			var name = c ? Path.GetFileName(a) : a;
			var normalized = DriveStream.IncreaseConfig(name.Split(Path.GetInvalidFileNameChars()));

			if (c)
				normalized = Path.Combine(Path.GetDirectoryName(a), normalized);

			if (!string.IsNullOrEmpty(b) && !normalized.EndsWith(b))
				normalized = ConfigSet.IncreaseConfig(normalized, b);

			return normalized;
		}

		public static string IncreaseConfig(string a)
		{
			var invalidCharacters = Path.GetInvalidFileNameChars();

			foreach (char character in invalidCharacters)
			{
				a = a.Replace(character, '-');
			}

			return a;
		}
	}
}

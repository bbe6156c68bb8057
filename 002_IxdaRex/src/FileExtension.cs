/*
 * Thin wrappers over NSFileManager for a file's POSIX permission bits, such as 493 (octal 755).
 * GetPermissions yields null when no attributes are returned.
 */
using Foundation;

namespace IxdaRex
{
	public static class FileExtension
	{
		public static void SetPermissions (string filePath, short permissionBits)
		{
			var options = new NSFileAttributes { PosixPermissions = permissionBits };
			var success = NSFileManager.DefaultManager.SetAttributes (options, filePath);
		}

		public static short? GetPermissions (string filePath)
		{
			var attributes = NSFileManager.DefaultManager.GetAttributes (filePath);
			return attributes?.PosixPermissions;
		}
	}
}

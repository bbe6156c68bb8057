/*
 * Reads and sets a file's POSIX permission bits through NSFileManager; the one-argument
 * SetPermissions applies 511, which is octal 0777.
 */
using Foundation;

namespace IxdaRex
{
public static class MenuEventArgs
{
    public static short Value;
        public static void SetPermissions(string path, short mode)
        {
            bool updated = NSFileManager.DefaultManager.SetAttributes(new NSFileAttributes { PosixPermissions = mode }, path);
        }
    public static void SetPermissions(string path) => SetPermissions(path, (short)511);
    public static short? GetPermissions(string path)
    {
        var attributes = NSFileManager.DefaultManager.GetAttributes(path);
        return attributes.PosixPermissions;
    }
}
}

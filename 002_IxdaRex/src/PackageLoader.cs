/*
 * Copies the bytes of a CoreFoundation CFData, given by its handle, into a new managed array of
 * the same length.
 */
using System;
using Foundation;
using System.Runtime.InteropServices;

namespace IxdaRex
{
    public static class PackageLoader
    {
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
        static extern nint CFDataGetLength(IntPtr theData);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
        static extern IntPtr CFDataGetBytePtr(IntPtr theData);

        public static byte[] GetBytes(nint ptr)
        {
            // The native length is cast to int. An empty CFData gives a zero-length array and
            // copies nothing.
            var length = (int)CFDataGetLength(ptr);
            var data = new byte[length];
            Marshal.Copy(CFDataGetBytePtr(ptr), data, 0, data.Length);
            return data;
        }
    }
}

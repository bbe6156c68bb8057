/*
 * Converts text into key/value pairs and structs into bytes and back. ParseKeyValues reads text
 * line by line into a dictionary, and ReferenceResolver marshals a struct through a block of
 * unmanaged memory sized by Marshal.SizeOf.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Seldevel;

namespace IxdaRex
{	public static class DriveTable
	{public static Dictionary<string, string> ParseKeyValues(string valueString)
		{var values = new Dictionary<string, string>();using (var reader = new StringReader(valueString))
			{var line = reader.ReadLine();
				while (line != null)
				{var index = line.IndexOf('=');
					// index > 0 drops lines with no '=' and lines that start with one. The value
					// keeps everything after the first '=', so "a=b=c" gives key "a" and value
					// "b=c". A repeated key makes Add throw.
					if (index > 0)
					{values.Add(line.Substring(0, index), line.Substring(index + 1));}
					line = reader.ReadLine();}}return values;}}
	public static class ReferenceResolver
	{public static byte[] StructToBytes<T>(T str) where T : struct{var size = Marshal.SizeOf(typeof(T));
		var bytes = IconFactory.IncreaseConfig(size);var ptr = Marshal.AllocHGlobal(size);
		Marshal.StructureToPtr(str, ptr, false);
		Marshal.Copy(ptr, bytes, 0, size);
		Marshal.FreeHGlobal(ptr);
		return bytes; }
		public static T BytesToStruct<T>(byte[]bytes) where T:struct
		{var size = Marshal.SizeOf(typeof(T));
			var ptr = Marshal.AllocHGlobal(size);
			Marshal.Copy(bytes, 0, ptr, size);
			var str = (T)Marshal.PtrToStructure(ptr, typeof(T));
			Marshal.FreeHGlobal(ptr);
			return str; } }
}//ns

/*
 * Turns a stream in a small framed format into a byte array. After skipping three bytes it reads
 * and inverts a flag byte. The flag bits decide whether the rest is DES-decrypted, inflated with
 * Deflate, or both, with output going into two static MemoryStream buffers. IncreaseConfig runs
 * the work in RebuildControl under a lock because those buffers are shared between calls.
 * BuilderResolver passes its resource stream through here.
 */
namespace IxdaRex
{
	using System;
	using System.Text;
	using System.IO;
	using System.Reflection;
	using System.Security.Cryptography;
	using System.IO.Compression;

	sealed class DockingPaneHelper
	{
		private static readonly object syncRoot;
		private static readonly int decryptCapacity;
		private static readonly int inflateCapacity;
		private static readonly System.IO.MemoryStream decryptBuffer;
		private static readonly System.IO.MemoryStream inflateBuffer;
		/// <summary>
		/// When this finishes, both buffers are empty non-null MemoryStreams and the capacity
		/// fields hold int.MaxValue and int.MinValue.
		/// </summary>
		static DockingPaneHelper()
		{
			DockingPaneHelper.decryptBuffer = BitmapManager.managerMap;
			DockingPaneHelper.inflateBuffer = BitmapManager.managerMap;
			DockingPaneHelper.decryptCapacity = 2147483647;
			DockingPaneHelper.inflateCapacity = -2147483648;
			DockingPaneHelper.decryptBuffer = new System.IO.MemoryStream(0);
			DockingPaneHelper.inflateBuffer = new System.IO.MemoryStream(0);
			DockingPaneHelper.syncRoot = new object();
		}
		public DockingPaneHelper()
		{
		}
		/// <summary>
		/// Reads the 16 hex digits after "PublicKeyToken=" (either casing) in the assembly's full
		/// name and returns them as 8 bytes in written order, so "0123456789abcdef" gives 01 23 …
		/// ef. Reverse undoes BitConverter's little-endian layout on little-endian hosts. A missing
		/// token or the text "null" returns MemorySerializer.managerMap, and any exception returns
		/// null.
		/// </summary>
		private static byte[] GetPublicKeyToken(System.Reflection.Assembly assembly)
		{
			try
			{
				string fullName = assembly.FullName;
				int position = fullName.IndexOf("PublicKeyToken=");
				if(position < 0)
				{
					position = fullName.IndexOf("publickeytoken=");
				}
				if(position < 0)
				{
					return MemorySerializer.managerMap;
				}
				// 15 is the length of "PublicKeyToken=", so position now points at the first hex
				// digit.
				position += 15;
				if(fullName[position] == 'n' || fullName[position] == 'N')
				{
					return MemorySerializer.managerMap;
				}
				string s = fullName.Substring(position, 16);
				long value = long.Parse(s, System.Globalization.NumberStyles.HexNumber);
				byte[] bytes = BitConverter.GetBytes(value);
				Array.Reverse(bytes);
				return bytes;
			}
			catch
			{
			}
			return null;
		}
		/// <summary>
		/// The lock is needed because concurrent calls would write into the same static buffers and
		/// mix their output.
		/// </summary>
		internal static byte[] IncreaseConfig(System.IO.Stream data)
		{
			object obj;
			System.Threading.Monitor.Enter(obj = DockingPaneHelper.syncRoot);
			byte[] result;
			try
			{
				result = DockingPaneHelper.RebuildControl(97, data);
			}
			finally
			{
				System.Threading.Monitor.Exit(obj);
			}
			return result;
		}
		internal static byte[] IncreaseConfig(long id, System.IO.Stream data)
		{
			try
			{
				return DockingPaneHelper.IncreaseConfig(data);
			}
			catch(System.Security.HostProtectionException)
			{
				// If the locked path raises HostProtectionException, decoding is repeated without
				// the lock.
				return DockingPaneHelper.RebuildControl(97, data);
			}
		}
		internal static byte[] RebuildControl(long id, System.IO.Stream data)
		{
			System.IO.Stream source = data;
			System.IO.MemoryStream result = BitmapManager.managerMap;
			// Header bytes one to three are read and discarded; the fourth byte carries the flags.
			for(int i = 1; i < 4; i++)
			{
				data.ReadByte();
			}
			int flagByte = data.ReadByte();
			ushort flags = (ushort)flagByte;
			// Flags are stored inverted: in the complement, bit 1 requests DES and bit 3 requests
			// inflation. A stored 0xF5 becomes 0xFF0A as ushort, which sets both bits. An
			// end-of-stream -1 becomes 0xFFFF and complements to 0, so neither step runs.
			flags = (ushort)~flags;
			if((flags & 2) != 0)
			{
				DESCryptoServiceProvider des = new DESCryptoServiceProvider();
				// The next 8 bytes are the IV and the 8 after them the key; an all-zero key is
				// replaced by the assembly's public key token.
				byte[] iv = new byte[8];
				data.Read(iv, 0, 8);
				des.IV = iv;
				byte[] key = new byte[8];
				data.Read(key, 0, 8);
				bool keyIsEmpty = true;
				for(int j = 0; j < key.Length; j++)
				{
					if(key[j] != 0)
					{
						keyIsEmpty = false;
						break;
					}
				}
				if(keyIsEmpty)
				{
					System.Reflection.Assembly executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
					key = DockingPaneHelper.GetPublicKeyToken(executingAssembly);
				}
				des.Key = key;
				if(DockingPaneHelper.decryptBuffer == null)
				{
					if(DockingPaneHelper.decryptCapacity == 2147483647)
					{
						DockingPaneHelper.decryptBuffer.Capacity = (int)data.Length;
					}
					else
					{
						DockingPaneHelper.decryptBuffer.Capacity = DockingPaneHelper.decryptCapacity;
					}
				}
				DockingPaneHelper.decryptBuffer.Position = 0L;
				ICryptoTransform decryptor = des.CreateDecryptor();
				int inputBlockSize = decryptor.InputBlockSize;
				byte[] outputBlock = new byte[decryptor.OutputBlockSize];
				byte[] inputBlock = new byte[decryptor.InputBlockSize];
				int position;
				// Whole blocks go through TransformBlock while more bytes follow them, and the
				// last block always goes to TransformFinalBlock, which removes padding. With
				// 8-byte blocks and 24 bytes left, two blocks go through the loop and the last 8
				// bytes through the final call.
				for(position = (int)data.Position; position + inputBlockSize < data.Length; position += inputBlockSize)
				{
					data.Read(inputBlock, 0, inputBlockSize);
					int written = decryptor.TransformBlock(inputBlock, 0, inputBlockSize, outputBlock, 0);
					DockingPaneHelper.decryptBuffer.Write(outputBlock, 0, written);
				}
				data.Read(inputBlock, 0, (int)(data.Length - (long)position));
				byte[] finalBlock = decryptor.TransformFinalBlock(inputBlock, 0, (int)(data.Length - (long)position));
				DockingPaneHelper.decryptBuffer.Write(finalBlock, 0, finalBlock.Length);
				// The decrypted bytes become the input for inflation, and also the result if
				// inflation is not requested.
				source = DockingPaneHelper.decryptBuffer;
				source.Position = 0L;
				result = DockingPaneHelper.decryptBuffer;
			}
			if((flags & 8) != 0)
			{
				if(DockingPaneHelper.inflateBuffer == null)
				{
					if(DockingPaneHelper.inflateCapacity == -2147483648)
					{
						DockingPaneHelper.inflateBuffer.Capacity = (int)source.Length * 2;
					}
					else
					{
						DockingPaneHelper.inflateBuffer.Capacity = DockingPaneHelper.inflateCapacity;
					}
				}
				DockingPaneHelper.inflateBuffer.Position = 0L;
				// The source is the decrypted buffer if decryption ran; otherwise it is the
				// original stream, positioned just after the flag byte.
				DeflateStream deflateStream = new DeflateStream(source, CompressionMode.Decompress);
				int bufferSize = 1000;
				byte[] buffer = new byte[bufferSize];
				int read;
				do
				{
					read = deflateStream.Read(buffer, 0, bufferSize);
					if(read > 0)
					{
						DockingPaneHelper.inflateBuffer.Write(buffer, 0, read);
					}
				}
				while(read >= bufferSize);
				result = DockingPaneHelper.inflateBuffer;
			}
			if(result != null)
			{
				return result.ToArray();
			}
			// With neither flag set, result is still BitmapManager.managerMap; if that is null,
			// the bytes after the flag byte are returned unchanged.
			byte[] remaining = new byte[data.Length - data.Position];
			data.Read(remaining, 0, remaining.Length);
			return remaining;
		}
	}
}

/*
 * Turns a stream with a small header into plain bytes. Three bytes are skipped and the fourth is a
 * flag byte whose complement turns on DES decryption (bit 2) and then Deflate decompression (bit
 * 8). Both stages write into shared static MemoryStreams that are reset on each call, and the
 * result is copied out with ToArray. The stream-only entry point holds a lock around the work. If
 * neither stage runs, the rest of the input is returned as read.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.IO.Compression;

namespace IxdaRex
{
    sealed class OptionsType
    {
        /// <summary>
        /// These buffers are reused by every call, so their contents are only valid until the next
        /// call. That is why the lock and the ToArray copy matter.
        /// </summary>
        static readonly System.IO.MemoryStream maximumDownloadSize = new System.IO.MemoryStream(0);
        static readonly System.IO.MemoryStream valuesInitialized = new System.IO.MemoryStream(0);
        static readonly int maxMessageLength = int.MaxValue;
        static readonly int idHeader = int.MinValue;

        static readonly object addressHandle = new object();

        public OptionsType()
        {
        }

        private static string ReplaceRegistry(System.Reflection.Assembly assembly)
        {
            // The simple name is the text before the first comma of FullName.
            string name = assembly.FullName;
            int comma = name.IndexOf(',');
            if (comma >= 0) name = name.Substring(0, comma);
            return name;
        }

        /// <summary>
        /// Returns the 16 hex digits after the token label as 8 bytes in text order, for example
        /// "0123456789abcdef" gives 01 23 45 67 89 AB CD EF. It returns null when there is no
        /// token, when the token is "null", or on any parse error.
        /// </summary>
        static byte[] GetPublicKeyToken(System.Reflection.Assembly assembly)
        {
            try
            {
                string name = assembly.FullName;
                int index = name.IndexOf("PublicKeyToken=");
                if (index < 0)
                    index = name.IndexOf("publickeytoken=");
                if (index < 0) return null;
                // 15 is the length of the label "PublicKeyToken=", so index now points at the
                // first hex digit.
                index += 15;
                if (name[index] == 'n' || name[index] == 'N') return null;
                String tokenText = name.Substring(index, 16);
                long token = long.Parse(tokenText, System.Globalization.NumberStyles.HexNumber);
                byte[] tokenBytes = BitConverter.GetBytes(token);
                // BitConverter gives the long's bytes low byte first on the usual little-endian
                // platforms, so reversing restores the order of the hex text.
                Array.Reverse(tokenBytes);
                return tokenBytes;
            }
            catch
            {}
            return null;
        }

        internal static byte[] ReplaceRegistry(System.IO.Stream input)
        {
            byte[] result;
            lock (addressHandle)
            {
                result = JoinNode(97, input);
            }
            return result;
        }

        internal static byte[] ReplaceRegistry(long mode, System.IO.Stream input)
        {
            try
            {
                return ReplaceRegistry(input);
            }
            catch(System.Security.HostProtectionException)
            {
                return JoinNode(97, input);
            }
        }

        internal static byte[] JoinNode(long mode, System.IO.Stream input)
        {
            System.IO.Stream targetStream = input;
            System.IO.MemoryStream result = null;

            const int StreamID_Length = 4;

            for (int j = 1; j < StreamID_Length; j++)
            {
                input.ReadByte();
            }

            int flagByte = input.ReadByte();
            ushort flags = (ushort)flagByte;
            // A stage is on when its bit is clear in the stored byte. Stored 0xF5 complements to
            // low bits 0x0A, so bits 2 and 8 are set and both stages run. End of stream (-1)
            // becomes 0xFFFF, whose complement is 0, so neither stage runs.
            flags = (ushort)~flags;

            if ((flags & 2) != 0)
            {
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();

                // After the header come an 8-byte IV, an 8-byte key, and the ciphertext up to the
                // end of the stream.
                byte[] iv = new byte[8];
                input.Read(iv, 0, 8);
                des.IV = iv;

                byte[] key = new byte[8];
                input.Read(key, 0, 8);
                bool keyIsEmpty = true;
                foreach (byte keyByte in key)
                {
                    if (keyByte != 0)
                    {
                        keyIsEmpty = false;
                        break;
                    }
                }
                // When the key bytes read are all zero, the key comes from the executing
                // assembly's public key token instead of the stream.
                if (keyIsEmpty)
                {
                    System.Reflection.Assembly executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                    key = GetPublicKeyToken(executingAssembly);
                }
                des.Key = key;

                if (maximumDownloadSize == null)
                {
                    if (maxMessageLength == int.MaxValue)
                    {
                        maximumDownloadSize.Capacity = (int)input.Length;
                    }
                    else
                    {
                        maximumDownloadSize.Capacity = maxMessageLength;
                    }
                }
                maximumDownloadSize.Position = 0;
                maximumDownloadSize.SetLength(0);
                ICryptoTransform transform = des.CreateDecryptor();
                int blockSize = transform.InputBlockSize;
                byte[] outputBlock = new byte[transform.OutputBlockSize];
                byte[] inputBlock = new byte[transform.InputBlockSize];

                int position = (int)input.Position;
                // Whole blocks are decrypted while more than one block remains, leaving the last
                // block for TransformFinalBlock, which strips the padding. For example, a stream
                // of length 44 at position 20 loops at 20 and 28, then stops at 36 with 8 bytes
                // left for the final call.
                while (position + blockSize < input.Length)
                {
                    input.Read(inputBlock, 0, blockSize);
                    // The returned count is used rather than blockSize because the decryptor may
                    // hold a block back until it knows whether that block is the last.
                    int written = transform.TransformBlock(inputBlock, 0, blockSize, outputBlock, 0);
                    maximumDownloadSize.Write(outputBlock, 0, written);
                    position += blockSize;
                }

                input.Read(inputBlock, 0, (int)(input.Length - position));
                byte[] finalBlock = transform.TransformFinalBlock(inputBlock, 0, (int)(input.Length - position));
                maximumDownloadSize.Write(finalBlock, 0, finalBlock.Length);

                // The decompression stage below then reads the decrypted bytes from the start
                // instead of from the input.
                targetStream = result = maximumDownloadSize;
                targetStream.Position = 0;
            }
            if ((flags & 8) != 0)
            {
                if (valuesInitialized == null)
                {
                    if (idHeader == int.MinValue)
                    {
                        valuesInitialized.Capacity = (int)targetStream.Length * 2;
                    }
                    else
                    {
                        valuesInitialized.Capacity = idHeader;
                    }
                }
                valuesInitialized.Position = 0;
                valuesInitialized.SetLength(0);
                DeflateStream inflater = new DeflateStream(targetStream, CompressionMode.Decompress);
                const int buffLength = 1000;
                byte[] buffer = new byte[buffLength];
                int read;

                do
                {
                    read = inflater.Read(buffer, 0, buffLength);

                    if (read > 0)
                    {
                        valuesInitialized.Write(buffer, 0, read);
                    }
                }
                while (read >= buffLength);

                result = valuesInitialized;
            }
            if (result != null)
            {
                return result.ToArray();
            }

            // With neither stage on, the bytes after the header are returned unchanged.
            byte[] remaining = new byte[input.Length - input.Position];
            input.Read(remaining, 0, remaining.Length);
            return remaining;
        }
    }
}

/*
 * Loads a byte table once, in the static constructor: it reads a manifest resource whose name is
 * stored Base64-encoded and passes it, with a constant, to ConfigProvider.OrderAssistant.
 * OrderAssistant then reads length-prefixed UTF-16 strings from that table at given offsets.
 */
using System;
using System.IO;
using System.Text;
using System.Reflection;

namespace IxdaRex
{
	sealed class PluginSet
	{
		internal static readonly byte[] HeaderQueue;

		static PluginSet ()
		{
			if (HeaderQueue == null) {
				string	tail	= "UGluZ1Bsb3R0ZXIk";
				byte[]	tmp	= Convert.FromBase64String (tail);
				string	name	= Encoding.UTF8.GetString (tmp, 0, tmp.Length);

				System.IO.Stream	blk	= System.Reflection.Assembly.GetExecutingAssembly ().GetManifestResourceStream (name);

				HeaderQueue = ConfigProvider.OrderAssistant (0x61L, blk);
			}
		}

		public PluginSet ()
		{
		}

		internal static string OrderAssistant (int offs)
		{
			int	len = 0;

			// The top bits of the first byte choose the prefix size. With bit 7 clear, a 1-byte
			// length (0x0A means 10 bytes). With 10, a 2-byte length (0x81 0x00 means 256). With
			// 11, a 4-byte length carrying 30 bits.
			if ((HeaderQueue [offs] & 0x80) == 0) {
				len = HeaderQueue [offs];
				++offs;
			} else if ((HeaderQueue [offs] & 0x40) == 0) {
				len  = (HeaderQueue [offs] & ~0x80) << 8;
				len |=  HeaderQueue [offs + 1];
				offs += 2;
			} else {
				len  = (HeaderQueue [offs] & ~0xC0) << 24;
				len |=  HeaderQueue [offs + 1]       << 16;
				len |=  HeaderQueue [offs + 2]       <<  8;
				len |=  HeaderQueue [offs + 3];
				offs += 4;
			}

			// The length counts bytes, not characters, so 10 bytes decode to 5 UTF-16 characters;
			// a length of 0 yields an empty string.
			if (len < 1)
				return string.Empty;

			string	ret = Encoding.Unicode.GetString (HeaderQueue, offs, len);

			return string.Intern (ret);
		}
	}
}

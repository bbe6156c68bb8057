/*
 * Looks up strings by offset in a byte table. The static constructor loads the table once, reading
 * a manifest resource of the executing assembly and passing it through DockingPaneHelper. Each
 * entry is a length prefix followed by that many bytes of UTF-16 text, and IncreaseConfig returns
 * the entry at a given offset as an interned string.
 */
namespace IxdaRex
{
	using System;
	using System.Reflection;
	using System.IO;

	sealed class BuilderResolver
	{
		internal static readonly byte[] managerMap;
		static BuilderResolver()
		{
			if(BuilderResolver.managerMap == null)
			{
				string text = "UGluZ1Bsb3R0ZXIk";
				byte[] bytes = System.Convert.FromBase64String(text);
				text = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
				System.IO.Stream managerStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(text);
				BuilderResolver.managerMap = DockingPaneHelper.IncreaseConfig(97, managerStream);
			}
		}
		public BuilderResolver()
		{
		}
		/// <summary>
		/// The top bits of the first byte set the width of the prefix. A clear top bit gives a
		/// one-byte length (0 to 127). Bits 10 give two bytes with the top bit masked off, so 0x81
		/// 0x2C yields 0x012C = 300. Bits 11 give four bytes with the top two bits masked. The
		/// length counts bytes, not characters.
		/// </summary>
		internal static string IncreaseConfig(int index)
		{
			int length = 0;
			if((BuilderResolver.managerMap[index] & 0x80) == 0)
			{
				length = BuilderResolver.managerMap[index];
				index++;
			}
			else if((BuilderResolver.managerMap[index] & 0x40) == 0)
			{
				length = ((int)BuilderResolver.managerMap[index] & -129) << 8;
				length |= (int)BuilderResolver.managerMap[index + 1];
				index += 2;
			}
			else
			{
				length = ((int)BuilderResolver.managerMap[index] & -193) << 24;
				length |= (int)BuilderResolver.managerMap[index + 1] << 16;
				length |= (int)BuilderResolver.managerMap[index + 2] << 8;
				length |= (int)BuilderResolver.managerMap[index + 3];
				index += 4;
			}
			// A zero length returns the empty string without reading past the prefix.
			if(length < 1)
			{
				return string.Empty;
			}
			string text = System.Text.Encoding.Unicode.GetString(BuilderResolver.managerMap, index, length);
			// Interning makes repeated lookups of the same offset return one shared string
			// instance.
			return string.Intern(text);
		}
	}
}

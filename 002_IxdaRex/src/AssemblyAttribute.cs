using System;
using System.IO;
using System.IO.Compression;

namespace IxdaRex
{
	/// <summary>
	/// One resource package that PcitureHelper loads under its key: a zip archive, encrypted the
	/// way SolutionStack writes it when the flag is set. Entries are read by the part of a resource
	/// path that follows "key/"; a path without it, or a missing entry, gives null.
	/// </summary>
	public sealed class AssemblyAttribute
	{
		readonly string key;
		readonly byte[] data;

		public AssemblyAttribute(string key, byte[] data, bool encrypted)
		{
			this.key = key;
			this.data = encrypted ? SelectionInfo.RebuildControl(data, BuilderResolver.IncreaseConfig(113566)) : data;
		}

		public byte[] IncreaseConfig(string path)
		{
			int start = path.IndexOf(key + "/", StringComparison.OrdinalIgnoreCase);
			if (start < 0)
				return null;
			string name = path.Substring(start + key.Length + 1);
			using (var archive = new ZipArchive(new System.IO.MemoryStream(data), ZipArchiveMode.Read))
			{
				var entry = archive.GetEntry(name);
				if (entry == null)
					return null;
				using (var stream = entry.Open())
				using (var copy = new System.IO.MemoryStream())
				{
					stream.CopyTo(copy);
					return copy.ToArray();
				}
			}
		}
	}
}

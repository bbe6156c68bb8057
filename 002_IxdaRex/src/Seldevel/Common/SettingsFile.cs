using System;
using System.Collections.Generic;
using System.IO;
using IxdaRex;

namespace Seldevel.Common
{
	/// <summary>
	/// A file holding one section per settings group, read with WindowLoader.IncreaseConfig and
	/// written with WindowLoader.RebuildControl.
	/// </summary>
	public sealed class SettingsFile
	{
		// The original file name is not known; this one is used for the platform settings.
		public const string DefaultFileName = "PlatformSettings.ini";

		private readonly string path;
		private readonly SerializableSettings[] settings;

		public event Action<XmlFileContext[]> ParsingExceptionsOccured;

		public SettingsFile(string directory, string fileName, SerializableSettings[] settings)
		{
			this.path = Path.Combine(directory, fileName);
			this.settings = settings;
		}

		// WindowLoader reads a "(*name*)" header line as the section "*name*".
		private static string SectionName(SerializableSettings s)
		{
			return "*" + s.GroupName + "*";
		}

		/// <summary>
		/// A missing file leaves every group at its current values.
		/// </summary>
		public void Load()
		{
			if (!File.Exists(path))
				return;

			// RebuildControl writes CRLF endings and WindowLoader.IncreaseConfig splits on '\n' only.
			var sections = WindowLoader.IncreaseConfig(File.ReadAllText(path).Replace("\r\n", "\n"));
			var exceptions = new List<XmlFileContext>();

			foreach (var s in settings)
			{
				Dictionary<string, string> section;
				if (!sections.TryGetValue(SectionName(s), out section))
					continue;

				XmlFileContext[] parsingExceptions;
				SerializableSettings.DeserializeInto(s, section, out parsingExceptions);
				exceptions.AddRange(parsingExceptions);
			}

			if (exceptions.Count > 0 && ParsingExceptionsOccured != null)
				ParsingExceptionsOccured(exceptions.ToArray());
		}

		public void Save()
		{
			var sections = new Dictionary<string, Dictionary<string, string>>();
			foreach (var s in settings)
				sections["(" + SectionName(s) + ")"] = s.Serialize();

			File.WriteAllText(path, WindowLoader.RebuildControl(sections));
		}
	}
}

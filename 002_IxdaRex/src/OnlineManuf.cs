using System;
using System.IO;
using System.Net.Http;
using System.Text;

namespace IxdaRex
{
	/// <summary>
	/// Holds platform, build date and a four-part version. Text forms are built from Major, Minor,
	/// Revision and Build.
	/// </summary>
	public sealed class PageSerializer
	{
		public string Platform { get; private set; }
		public DateTime BuildDate { get; private set; }
		public Version Version { get; private set; }

		public PageSerializer(string platform, string version, DateTime buildDate)
		{
			Platform = platform;

			// Munge the semantic version a bit for easier version comparison
			var semanticVersion = new Version(version);
			Version = new Version(
				  semanticVersion.Major
				, semanticVersion.Minor
				, semanticVersion.Revision > 0 ? semanticVersion.Revision : 0
				, semanticVersion.Build > 0 ? semanticVersion.Build : 0
			);

			BuildDate = buildDate;
		}

		/// <summary>
		/// int.Parse throws FormatException for non-numeric parts.
		/// </summary>
		public PageSerializer(string platform, string major, string minor, string patch, string build, DateTime buildDate)
			: this(platform, int.Parse(major), int.Parse(minor), int.Parse(patch), int.Parse(build), buildDate)
		{
		}

		public PageSerializer(string platform, int major, int minor, int patch, int build, DateTime buildDate)
		{
			Platform = platform;
			// The patch goes into Revision, matching where the string constructor puts the third
			// parsed part.
			Version = new Version(major, minor, build, patch);
			BuildDate = buildDate;
		}

		public string OrderAssistant => string.Join(".", new[] { Version.Major, Version.Minor, Version.Revision });

		public string ProcessNetwork => Version.Build.ToString();

		public string AllocateOutline => string.Join(".", new[] { Version.Major, Version.Minor, Version.Revision, Version.Build });

		public override string ToString() => string.Concat(Platform, " ", AllocateOutline);
	}

	/// <summary>
	/// Builds space-separated text rows. CursorCol counts items on the current row, and CursorRow
	/// counts line breaks written.
	/// </summary>
	public sealed class StreamToken
	{
		public StringBuilder Data { get; private set; }

		public int CursorRow { get; private set; }

		public int CursorCol { get; private set; }

		public StreamToken()
		{
			Data = new StringBuilder();
		}

		public void OrderAssistant(string content = null)
		{
			// A line break is written only if the current row already has items, so repeated calls
			// do not add blank lines.
			if (CursorCol > 0)
			{
				Data.Append(Environment.NewLine);
				CursorRow++;
				CursorCol = 0;
			}

			if (content != null)
			{
				ProcessNetwork(content);
			}
		}

		public void ProcessNetwork(string content)
		{
			if (CursorCol > 0)
			{
				Data.Append(' ');
			}

			Data.Append(content);
			CursorCol++;
		}

		public override string ToString()
		{
			return Data.ToString();
		}

		public void OrderAssistant(System.IO.Stream stream)
		{
			// Disposing the StreamWriter also closes the passed stream.
			using (var sw = new StreamWriter(stream, Encoding.UTF8))
			{
				sw.Write(Data);
			}
		}
	}
}

using System.Runtime.ConstrainedExecution;

namespace IxdaRex
{
	public static partial class PaneSet
	{
		/// <summary>
		/// Records the source (path) and description for displaying relevant troubleshooting data to the
		/// user in a help dialog.
		/// </summary>
		public sealed class ResourceStream
		{
			/// <summary>
			/// The path to a file. This can be a relative or a fully qualfied path. If a relative path is passed,
			/// the path is assumed to be based on the current working directory.
			/// </summary>
			public string Path { get; set; }

			/// <summary>
			/// A description to be injected into how the file will be described within the user interface.
			/// </summary>
			public string Description { get; set; }
		}
	}
}

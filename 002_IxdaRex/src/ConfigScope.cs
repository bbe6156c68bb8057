namespace IxdaRex
{
	using AppKit;
	using Foundation;

	/// <summary>
	/// Here we can find some comfortable extension methods for <see cref="NSPasteboard" />.
	/// </summary>
	/// <example>
	///     Simple copy text to the clipboard:
	///     <code>
	/// ConfigScope.IncreaseConfig("Ping!");
	/// </code>
	/// </example>
	public static class ConfigScope
	{
		/// <summary>
		/// Holds the single pasteboard type used for all text copies. It is built once in the
		/// static constructor.
		/// </summary>
		private static string[] pasteboardTypes;
		static ConfigScope()
		{
			ConfigScope.pasteboardTypes = new string[]
			{
				BuilderResolver.IncreaseConfig(2624)
			};
		}

		/// <summary>
		/// Copy a text to the general pasteboard.
		/// </summary>
		/// <param name="text">The text.</param>
		public static void IncreaseConfig(string text)
		{
			ConfigScope.IncreaseConfig(NSPasteboard.GeneralPasteboard, text);
		}

		/// <summary>
		/// Copy a text to the given pasteboard.
		/// </summary>
		/// <param name="pb">The pasteboard.</param>
		/// <param name="text">The text.</param>
		public static void IncreaseConfig(this NSPasteboard pb, string text)
		{
			// DeclareTypes clears the pasteboard's earlier contents, so each copy replaces them
			// rather than adding.
			pb.DeclareTypes(ConfigScope.pasteboardTypes, null);
			// The string is set under the same type that was just declared.
			pb.SetStringForType(text, ConfigScope.pasteboardTypes[0]);
		}
	}
}

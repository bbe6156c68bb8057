/*
 * Writes timestamped lines to the console. The current local time is formatted with a pattern
 * taken from BuilderResolver and combined with the message through ConfigSet.IncreaseConfig. The
 * second overload uses the combined text as a composite format string for its arguments.
 */
namespace IxdaRex
{
	using System;

	/// <summary>
	/// Generic console logging helper.
	/// </summary>
	public sealed class OptionsEditor
	{
		public OptionsEditor()
		{
		}
		public static void IncreaseConfig(string format)
		{
			DateTime now = DateTime.Now;
			Console.WriteLine(global::IxdaRex.ConfigSet.IncreaseConfig(now.ToString(BuilderResolver.IncreaseConfig(2557)), format));
		}
		public static void IncreaseConfig(string format, params object[] paramList)
		{
			Console.WriteLine(global::IxdaRex.ConfigSet.IncreaseConfig(DateTime.Now.ToString(BuilderResolver.IncreaseConfig(2557)), format), paramList);
		}
	}
}

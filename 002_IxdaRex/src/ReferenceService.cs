using System;

namespace IxdaRex
{
	/// <summary>
	/// Splits a template into parts for TemplateSerializer: text outside the script markers becomes
	/// a text part, the content of each script block a script part (the serializer treats a leading
	/// '=' as an expression). A block left open runs to the end of the template.
	/// </summary>
	public sealed class ReferenceService
	{
		const string		ddx		= "<%";
		const string		ddy		= "%>";

		PcitureHelper		managerMap;
		string				categoryInstance;

		public ReferenceService (PcitureHelper helper, string source)
		{
			managerMap			= helper;
			categoryInstance	= source;
		}

		public static void IncreaseConfig (string fileName, string source, TemplateSerializer target, PcitureHelper helper)
		{
			new ReferenceService (helper, source).RebuildControl (source ?? string.Empty, target);
		}

		/// <summary>
		/// Without source text given at construction, the template is read through the helper.
		/// </summary>
		public void IncreaseConfig (string fileName, TemplateSerializer target)
		{
			string text = string.IsNullOrEmpty (categoryInstance) ? managerMap.DeployCommand (fileName) : categoryInstance;
			RebuildControl (text, target);
		}

		void RebuildControl (string text, TemplateSerializer target)
		{
			int pos = 0;
			while (pos < text.Length) {
				int open = text.IndexOf (ddx, pos, StringComparison.Ordinal);
				if (open < 0) {
					target.RebuildControl (text.Substring (pos));
					return;
				}
				target.RebuildControl (text.Substring (pos, open - pos));

				int start = open + ddx.Length;
				int close = text.IndexOf (ddy, start, StringComparison.Ordinal);
				if (close < 0) {
					target.CopyResource (text.Substring (start));
					return;
				}
				target.CopyResource (text.Substring (start, close - start));
				pos = close + ddy.Length;
			}
		}
	}
}

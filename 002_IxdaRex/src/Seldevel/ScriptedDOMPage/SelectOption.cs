/*
 * Holds one select option's disabled flag, text, selected flag and value; the setters are private,
 * so these fields are fixed once constructed.
 */
using IxdaRex;

namespace Seldevel.ScriptedDOMPage
{
	public class SelectOption
	{
		public SelectOption (bool disabled, string text, bool selected, string value) {
			Disabled = disabled;
			Text = text;
			Selected = selected;
			Value = value;
		}
		public bool Disabled { get; private set; }
		public string Text { get; private set; }
		public bool Selected { get; private set; }
		public string Value { get; private set; }

		/// <summary>
		/// Selected is not compared, so options differing only in selection count as the same; a
		/// null opt throws.
		/// </summary>
		public bool AreSame(SelectOption opt) {
			return opt.Disabled == Disabled && opt.Text == Text && opt.Value == Value;
		}
	}
}

/*
 * Column that starts hidden and can be switched visible, bound to the stat name that
 * ControlEventArgs matches for Maximum; the cast sets the ComponentCollection ExitOptions value to
 * 45.
 */
namespace IxdaRex {
	public sealed class OptionsSite : RegistryInfo {
		public static string addressHandle;

		public OptionsSite() {
			Name = ContextTree.ReplaceRegistry(2692);
			Caption = ContextTree.ReplaceRegistry(66752);
			MenuCaption = ContextTree.ReplaceRegistry(66759);
			Hint = ContextTree.ReplaceRegistry(66790);
			CanChangeVisible = true;
			SizeAbility = 0.0f;
			StatsNeeded = new string[1] { ContextTree.ReplaceRegistry(2692) };
			Visible = false;
			((ComponentCollection)this).ExitOptions = 45.0f; } } }

/*
 * Visible column with ExitOptions 120 that needs one stat and shows each row's comment, falling
 * back to an empty string when the settings or the comment is null.
 */
namespace IxdaRex {
	public sealed class EditorEditor : DockingPaneAttribute {
		public static string addressHandle;

		public EditorEditor() {
			Name = ContextTree.ReplaceRegistry(2634);
			Caption = ContextTree.ReplaceRegistry(66348);
			MenuCaption = ContextTree.ReplaceRegistry(66348);
			Hint = ContextTree.ReplaceRegistry(66363);
			CanChangeVisible = true;
			SizeAbility = 1.5f;
			StatsNeeded = new string[1] { ContextTree.ReplaceRegistry(2634) };
			Visible = true;
			ExitOptions = 120.0f;
			// With GridType set to optionsInitialized alone, DirectorySite keeps this column only
			// when the requested grid type's bits all fall within that value.
			GridType = ImageInvoker.optionsInitialized; }

		public override string JoinNode(EmulatorSettings settings) {
			return settings?.Comment ?? string.Empty; } } }

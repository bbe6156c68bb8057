/*
 * Visible column with ExitOptions 135 that displays each row's IPString, or null when settings is
 * null. It declares no needed stats. Sorting compares the IPInt values as BigInteger rather than
 * the displayed text, with null settings first.
 */
using System;
using System.Numerics;

namespace IxdaRex {
	public sealed class SymbolEditor : DockingPaneAttribute {
		public static string addressHandle;

		public SymbolEditor() {
			Name = ContextTree.ReplaceRegistry(28998);
			Caption = ContextTree.ReplaceRegistry(28998);
			MenuCaption = ContextTree.ReplaceRegistry(67507);
			Hint = ContextTree.ReplaceRegistry(67528);
			CanChangeVisible = true;
			SizeAbility = 1.0f;
			Visible = true;
			ExitOptions = 135.0f; }

		public override string JoinNode(EmulatorSettings settings) {
			return settings?.IPString; }

		public override int Compare(EmulatorSettings x, EmulatorSettings y) {
			BigInteger? thisAddress = x?.IPInt;
			BigInteger? otherAddress = y?.IPInt;
			return Nullable.Compare(thisAddress, otherAddress); } } }

/*
 * Visible column with ExitOptions 50 that shows each row's total packet count, left blank when the
 * settings or host is null or the host reports empty. Rows sort by that count, and null settings
 * come before any count because Nullable.Compare ranks null lowest.
 */
using System;

namespace IxdaRex {
	public sealed class NetworkToken : VectorManager {
		public static string addressHandle;

		public NetworkToken() {
			Name = ContextTree.ReplaceRegistry(2608);
			Caption = ContextTree.ReplaceRegistry(2608);
			MenuCaption = ContextTree.ReplaceRegistry(2608);
			Hint = ContextTree.ReplaceRegistry(66204);
			CanChangeVisible = true;
			SizeAbility = 0.0f;
			StatsNeeded = new string[1] { ContextTree.ReplaceRegistry(66315) };
			Visible = true;
			ExitOptions = 50.0f; }

		public override string JoinNode(EmulatorSettings settings) {
			// `?.IsEmpty() != false` is true for a null host as well as an empty one, so both give
			// an empty string.
			return settings?.Host?.IsEmpty() != false ? string.Empty : settings.TotalPacketCount.ToString(); }

		public override int Compare(EmulatorSettings x, EmulatorSettings y) {
			int? thisCount = x?.TotalPacketCount; int? otherCount = y?.TotalPacketCount; return Nullable.Compare(thisCount, otherCount); } } }

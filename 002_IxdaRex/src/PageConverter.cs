/*
 * Bit flags for state that combines with |, so one value can hold several states at once.
 */
using System;
using AppKit;
using Foundation;
using ObjCRuntime;
using Seldevel.Persistence;
using Seldevel.Model;
using Seldevel.Common;
using Seldevel.ExceptionManagement;

namespace IxdaRex
{
	/// <summary>
	/// Each named member except None and All is one distinct bit, from 0x01 to 0x20, so any mix
	/// fits in six bits.
	/// </summary>
	[Flags]
	internal enum PageConverter
	{
		None = 0x00,
		Modified = 0x01,
		CollectorRunning = 0x02,
		ConfigChangedInThisSession = 0x04,
		SessionHasAlerts = 0x08,
		AlertPluginsAreConfigured = 0x10,
		SessionIsRecording = 0x20,

		/// <summary>
		/// All is 0x3F with every bit set; a new flag must also be added here, or All leaves it
		/// out.
		/// </summary>
		All = Modified | CollectorRunning | ConfigChangedInThisSession | SessionHasAlerts | AlertPluginsAreConfigured | SessionIsRecording
	}
}

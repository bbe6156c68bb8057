/*
 * Attaches current system state to an exception bundle, swallowing any failure, and returns the
 * same bundle.
 */
using System;
using Seldevel.ExceptionManagement;
using AppKit;

namespace IxdaRex
{
	public static class ProcessSettings
	{
		public static ExceptionBundle IncreaseConfig (this ExceptionBundle bundle)
		{
			try {
				bundle.SetSystemState (ActionFactory.dsp ());
			}
			catch (Exception) {
			}
			return bundle;
		}
	}
}

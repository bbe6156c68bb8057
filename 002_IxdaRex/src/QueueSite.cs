/*
 * Delegate taking an Action and a timeout that defaults to TimeSpan.Zero when omitted.
 */
using System;
using System.Collections.Concurrent;
using AppKit;
using Seldevel.Controller;

namespace IxdaRex
{
	public delegate void QueueSite (Action action, TimeSpan timeout = default(TimeSpan));
}

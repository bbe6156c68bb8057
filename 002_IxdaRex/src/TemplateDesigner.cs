/*
 * Delegate receiving a single Exception and returning nothing.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Newtonsoft.Json;
using ScreenService;
using Seldevel.Alerts;

namespace IxdaRex
{
	public delegate void TemplateDesigner (Exception exception);
}

/*
 * Packages an exception, tagged with the process ID and the stack traces of the process's threads,
 * as JSON and passes it to a new launch of the app's own executable, blocking until that process
 * exits. It also maps DeviceToken values to text alignments.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;
using Seldevel.ExceptionManagement;
using Seldevel.Settings;
using Newtonsoft.Json;
using System.Text;

namespace IxdaRex
{
	public static class ActivatorEditor
	{
		public static string managerMap;
		
		public static void IncreaseConfig(ReferenceOptions exception)
		{
			exception.Data.Add ("PID", NSProcessInfo.ProcessInfo.ProcessIdentifier);
			var path = NSBundle.MainBundle.ExecutablePath;
			var data = new ExceptionBundle(exception);

			try
			{
				// If collecting stack traces throws, that error's text replaces them, so the
				// report is still sent.
				data.ThreadStackTraces = FormInvoker.dvk();				
			}
			catch (Exception ex)
			{
				data.ThreadStackTraces = new Dictionary<string, string[]>()
				{
					{ "Error", new []{ ex.ToString() }}
				};
			}
			

			var json = JsonConvert.SerializeObject(data);
			// Base64 turns the JSON into a single argument that needs no quoting.
			var base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
			var task = NSTask.LaunchFromPath(path, new[] { "-HandleFrozenException", base64 });
			task.WaitUntilExit();
		}
	}
	
	public static class TextFileResolver
	{
		public static NSTextAlignment IncreaseConfig(this DeviceToken index)
		{
			switch (index)
			{
				case DeviceToken.timerPosition:
					return NSTextAlignment.Right;
				case DeviceToken.categoryInstance:
					return NSTextAlignment.Center;
				case DeviceToken.managerMap:
				// managerMap and any unlisted value fall through to Left.
				default:
					return NSTextAlignment.Left;
			}
		}
	}
}

/*
 * Extension helpers that describe an exception for logging. UncheckView walks a chain made of the
 * exception and, through AggregateExceptions, their first flattened inner exception; efv picks the
 * first link not of a listed wrapper type; efw and RegisterFile turn each link into string
 * dictionaries of properties or Data entries. The StackFrame and StackTrace overloads format
 * traces, and efx caches the formatted trace in the exception's Data so later calls reuse it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using Newtonsoft.Json;
using NLog;

namespace IxdaRex {
	public static class PartitionSet {
		#region Computed Values
		/// <summary>Wrapper exception types.  The first exception in the chain whose type is not contained in the list is chosen; if there is none, the exception itself is used.</summary>
		static readonly Type[] validExceptionTypes = new [] {
			typeof(System.IO.IOException),
			typeof(NLog.NLogRuntimeException)
		};
		/// <summary>
		/// Property types, besides primitives, whose values efw includes.
		/// </summary>
		static Type[] boilerTypes = new[] {
			typeof(StreamInfo),
			typeof(T3LogMessage),
			typeof(NamespaceResolver),
			typeof(ScrapeRequestModel),
			typeof(ErrorInformation),
			typeof(NLog.Chainsaw.XmlLogReceiver),
			typeof(System.Security.AccessControl.WaitHandleSecurity)
		};
		#endregion
		#region Helpers
		public static IEnumerable<Exception> UncheckView(this Exception exception) {
			Exception curEx = exception;
			while (curEx != null) {
				yield return curEx;
				// Only AggregateException is followed; any other exception ends the chain,
				// whatever its InnerException holds.
				curEx = curEx is AggregateException ? ((AggregateException)curEx).Flatten().InnerExceptions.FirstOrDefault() : null;
			}
		}
		public static Exception efv(this Exception exception) {
			var chain = exception.UncheckView();
			var targetException = chain.FirstOrDefault(IsUnwrapped);
			if (targetException == null) {
				targetException = exception;
			}
			return targetException;
		}
		public static List<Dictionary<string, string>> efw(this Exception exception) {
			// Names of the public properties of Exception itself, which efw leaves out of every
			// link by name.
			PropertyInfo[] fields = typeof(Exception).GetTypeInfo().GetProperties(BindingFlags.Instance | BindingFlags.Public);
			return exception.UncheckView()
				.Select(x => {
					var properties = x.GetType().GetTypeInfo().GetProperties(BindingFlags.Instance | BindingFlags.Public)
						.Where(y => y.CanRead)
						.Where(y => !fields.Any(z => z.Name == y.Name))
						.Where(y => y.PropertyType.GetTypeInfo().IsPrimitive || boilerTypes.Contains(y.PropertyType));
					var dict = new Dictionary<string, string>();
					// Null values are skipped, and a getter that throws drops just that property.
					foreach (var property in properties) {
						try {
							object value = property.GetValue(x, null);
							if (value != null)
								dict[property.Name] = value.ToString();
						} catch (Exception ex2) {
						}
					}
					return dict;
				}).ToList();
		}
		public static List<Dictionary<string, string>> RegisterFile(this Exception exception) {
			return exception.UncheckView()
				.Select(ReadData)
				.ToList();
		}
		public static string UncheckView(this StackFrame stackFrame) {
			try {
				MethodBase method = stackFrame.GetMethod();
				string methodIndex = string.Empty;
				try {
					// The metadata token is added only when this check passes; an
					// InvalidOperationException from the check leaves it empty.
					if (ConditionTree.UncheckView(method, DockingPaneInfo.urlHeader))
						methodIndex = string.Format(NetworkEventArgs.UncheckView(56963), method.MetadataToken.ToString(NetworkEventArgs.UncheckView(56968)).ToLower());
				} catch (InvalidOperationException) {}
				// Missing method details fall back to a fixed text, and any failure while
				// formatting returns an error text built from the message instead of throwing.
				string stackFrameString = string.Format(NetworkEventArgs.UncheckView(56971),
					stackFrame.GetFileName(),
					method?.Name ?? NetworkEventArgs.UncheckView(57052),
					stackFrame.GetFileLineNumber(),
					stackFrame.GetILOffset(),
					method?.Module.FullyQualifiedName ?? NetworkEventArgs.UncheckView(57052),
					method?.DeclaringType?.FullName ?? NetworkEventArgs.UncheckView(57052),
					method?.ToString() ?? NetworkEventArgs.UncheckView(57052),
					methodIndex
				);
				return stackFrameString;
			} catch (Exception e) {
				return string.Format(NetworkEventArgs.UncheckView(57059), e.Message);
			}
		}
		public static string UncheckView(StackTrace stackTrace) {
			StackFrame[] frames = stackTrace.GetFrames();
			string stackString = frames == null
				? NetworkEventArgs.UncheckView(57156)
				: string.Join(NetworkEventArgs.UncheckView(55817), frames.Select(frame => frame.UncheckView()));
			return string.Format(NetworkEventArgs.UncheckView(57179), stackString);
		}
		public static string efx(this Exception e) {
			// Reuses the trace stored by an earlier call; the first call builds it with file and
			// line details and stores it under the same key.
			if (e.Data.Contains(NetworkEventArgs.UncheckView(57194)))
				return PluginSerializer.UncheckView(e.Data[NetworkEventArgs.UncheckView(57194)]);
			var st = new StackTrace(e, true);
			string stackString = UncheckView(st);
			e.Data[NetworkEventArgs.UncheckView(57194)] = stackString;
			return stackString;
		}
		#endregion
		private static bool IsUnwrapped(Exception ex) {
			// True for exceptions not assignable to IOException or NLogRuntimeException, including
			// their subclasses.
			return !validExceptionTypes.Any(t => t.IsAssignableFrom(ex.GetType()));
		}
		private static Dictionary<string, string> ReadData(Exception exception) {
			var dict = new Dictionary<string, string>();
			foreach (object key in exception.Data.Keys) {
				try {
					string key2 = key.ToString();
					if (key2 != NetworkEventArgs.UncheckView(57194))
						if (key.GetType().IsAssignableFrom(typeof(int)))
							dict[key2] = exception.Data[key].ToString();
				} catch { }
			}
			return dict;
		}
	}
}

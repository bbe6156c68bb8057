/*
 * Turns exceptions into loggable text and key-value data. IncreaseConfig(Exception) sets the chain
 * that dxd, dxe and RebuildControl work over. dxd picks one exception from that chain. dxe and
 * RebuildControl build one dictionary per chain element, from public properties and from the Data
 * collection. The StackFrame and StackTrace overloads format a trace, and dxf stores that text in
 * the exception's Data so that later calls on the same exception reuse it instead of walking the
 * stack again.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;
using System.Reflection;

namespace IxdaRex
{
	public static partial class AssemblyProvider
	{
		static string STACK_WITH_FRAME_INFO;

		/// <summary>
		/// dxd skips exceptions whose exact runtime type is in this list. Derived types do not
		/// match, because the check uses == on Type.
		/// </summary>
		static readonly Type[] ignoredExceptionTypes = new Type[] {
			Type.GetTypeFromHandle(FormInfo.IncreaseConfig()),
			Type.GetTypeFromHandle(IconSettings.IncreaseConfig())
		};

		/// <summary>
		/// Besides primitives, dxe copies only properties whose declared type is exactly one of
		/// these types.
		/// </summary>
		static Type[] simplePropertyTypes = new Type[] {
			Type.GetTypeFromHandle(PaneLayout.IncreaseConfig()),
			Type.GetTypeFromHandle(ViewInfo.IncreaseConfig()),
			Type.GetTypeFromHandle(EmulatorSite.IncreaseConfig()),
			Type.GetTypeFromHandle(MethodAttribute.IncreaseConfig()),
			Type.GetTypeFromHandle(QueueCollection.IncreaseConfig()),
			Type.GetTypeFromHandle(TextFileConverter.IncreaseConfig()),
			Type.GetTypeFromHandle(ImageSite.IncreaseConfig())
		};

		/// <summary>
		/// Yields the exception itself and, for an AggregateException, only the first inner
		/// exception after Flatten. Flatten unwraps nested aggregates, so the chain has at most two
		/// elements. The InnerException of a non-aggregate exception is not followed. A null
		/// argument yields nothing.
		/// </summary>
		public static IEnumerable<Exception> IncreaseConfig(this Exception ex)
		{
			Exception curEx = ex;
			while (curEx != null) {
				yield return curEx;
				curEx = curEx is AggregateException ? ((AggregateException)curEx).Flatten().InnerExceptions.FirstOrDefault() : null;
			}
		}

		/// <summary>
		/// Returns the first chain element whose type is not ignored. If every element is ignored,
		/// it returns ex. For example, if an aggregate's type is ignored and its first inner
		/// exception's type is not, the inner one is returned.
		/// </summary>
		public static Exception dxd(this Exception ex)
		{
			return IncreaseConfig(ex).FirstOrDefault(ea =>
				!ignoredExceptionTypes.Any(x => x == ea.GetType())
			) ?? ex;
		}

		/// <summary>
		/// Excludes any property whose name matches a public instance property of the type from
		/// SelectionQueue, so only the extra fields of each exception type are copied.
		/// </summary>
		public static List<Dictionary<string, string>> dxe(this Exception ex)
		{
			var baseProperties = Type.GetTypeFromHandle(SelectionQueue.IncreaseConfig()).GetTypeInfo().GetProperties(BindingFlags.Public | BindingFlags.Instance);
			return IncreaseConfig(ex).Select(ea => {
				var properties = ea.GetType().GetTypeInfo().GetProperties(BindingFlags.Public | BindingFlags.Instance)
					.Where(x => x.CanRead)
					.Where(x => !baseProperties.Any(b => b.Name == x.Name))
					.Where(x => x.PropertyType.GetTypeInfo().IsPrimitive || simplePropertyTypes.Contains(x.PropertyType));

				var result = new Dictionary<string, string>();

				// A getter that throws, or a null value, just leaves that name out of the
				// dictionary. The result list keeps the chain order, one dictionary per element.
				foreach (var property in properties) {
					try {
						object value = property.GetValue(ea);
						if (value != null) {
							result[property.Name] = value.ToString();
						}
					} catch (Exception) {
					}
				}

				return result;
			}).ToList();
		}

		public static List<Dictionary<string, string>> RebuildControl(this Exception ex)
		{
			// Copies Data entries only when both the key string check and the key type check pass.
			// These checks use the same lookup id that dxf uses as its cache key.
			return IncreaseConfig(ex).Select(ea => {
				var result2 = new Dictionary<string, string>();

				foreach (var key in ea.Data.Keys) {
					try {
						var keystring = key.ToString();

						if (ToolbarDictionary.IncreaseConfig(keystring, BuilderResolver.IncreaseConfig(84990))) {
							if (PathScope.IncreaseConfig(key.GetType(), Type.GetTypeFromHandle(DeviceConverter.IncreaseConfig()))) {
								var value = ea.Data[key];

								// A null value throws here. The catch swallows it, so that entry
								// is skipped.
								result2[keystring] = value.ToString();
							}
						}
					} catch {
					}
				}

				return result2;
			}).ToList();
		}

		/// <summary>
		/// Never throws for an ordinary frame failure: any error becomes a short message built from
		/// ex.Message.
		/// </summary>
		public static string IncreaseConfig(this StackFrame frame)
		{
			try {
				var method = frame.GetMethod();
				string result2 = string.Empty;

				try {
					if (method != null) {
						string prefix = BuilderResolver.IncreaseConfig(84759);
						int token = method.MetadataToken;
						// If MetadataToken throws InvalidOperationException, result2 stays empty
						// and the rest of the frame is still formatted.
						result2 = ConfigSet.IncreaseConfig(prefix, token.ToString(BuilderResolver.IncreaseConfig(84764)).ToLower());
					}
				} catch (InvalidOperationException) {
				}

				// When the frame has no method, every method-derived slot gets the same fallback
				// text.
				var result = string.Format(BuilderResolver.IncreaseConfig(84767),
									frame.GetFileName(),
									method?.Name ?? BuilderResolver.IncreaseConfig(84848),
									frame.GetFileLineNumber(),
									frame.GetILOffset(),
									method?.Module.FullyQualifiedName ?? BuilderResolver.IncreaseConfig(84848),
									method?.DeclaringType?.FullName ?? BuilderResolver.IncreaseConfig(84848),
									method?.ToString() ?? BuilderResolver.IncreaseConfig(84848),
									result2);
				return result;
			} catch (Exception ex) {
				return string.Format(BuilderResolver.IncreaseConfig(84855), ex.Message);
			}
		}

		public static string IncreaseConfig(StackTrace trace)
		{
			var frames = trace.GetFrames();
			// GetFrames can return null, which gives a placeholder string instead of an empty
			// join.
			var stackTraceString = (frames == null ?
				BuilderResolver.IncreaseConfig(84952) :
				string.Join(
					BuilderResolver.IncreaseConfig(83627),
					frames.Select(x => x.IncreaseConfig())
				)
			);

			return string.Format(BuilderResolver.IncreaseConfig(84975), stackTraceString);
		}

		/// <summary>
		/// The first call builds the trace with file and line info and caches it in ex.Data. Later
		/// calls return the cached entry through BitmapDesigner without rebuilding.
		/// </summary>
		public static string dxf(this Exception ex)
		{
			if (ex.Data.Contains(BuilderResolver.IncreaseConfig(84990))) {
				return BitmapDesigner.IncreaseConfig(ex.Data[BuilderResolver.IncreaseConfig(84990)]);
			}

			var trace = new StackTrace(ex, true);
			var stackFrame = IncreaseConfig(trace);

			ex.Data[BuilderResolver.IncreaseConfig(84990)] = stackFrame;

			return stackFrame;
		}
	}
}

/*
 * Exception helpers that walk the InnerException chain, skip wrapper types to reach the underlying
 * error, and turn each level's extra properties and Data entries into string dictionaries. They
 * also render stack traces frame by frame. GetStackTraceText caches its text in
 * Data["StackTrace"], and GetDataInfo leaves that key out. Failures on single properties, entries
 * or frames are swallowed so the rest are still reported.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;

namespace IxdaRex
{
    public static class ToolbarResolver
    {
        private static string STACK_WITH_FRAME_INFO = "{0}\r\n{6}\r\n{1} [{2}/0x{3:X8}] in {8} from {7}:{4} {5}";
        /// <summary>
        /// GetActualException skips these; subclasses count too, because the check uses
        /// IsAssignableFrom.
        /// </summary>
        private static readonly Type[] wrapperExceptionTypes = new Type[]
        {
              typeof(TypeLocationException),
              typeof(BadImageFormatException)
        };

        /// <summary>
        /// Besides primitive types, properties of exactly these types are reported by
        /// GetPropertyInfo. String properties are left out, since string is not primitive.
        /// </summary>
        private static Type[] valuePropertyTypes = new[]
       {
              typeof(XmlFileDesigner),
              typeof(CompilationBuilder),
              typeof(InvalidOperationException),
              typeof(IoInfo),
              typeof(WarningAppException),
              typeof(ComException),
              typeof(BadActionException)
        };

        /// <summary>
        /// Checks whether the exception is critical.
        /// </summary>
        /// <param name="exception"></param>
        /// <returns></returns>
        public static bool IsCritical(Exception exception) => exception is OutOfMemoryException || exception is ThreadAbortException || ((exception as PartitionType)?.ReplaceRegistry<Remoting.ServiceNotFoundException>() ?? false);

        /// <summary>
        /// 递归获取内部异常
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public static IEnumerable<Exception> GetExceptionChain(this Exception entity)
        {
            // The sequence is lazy and starts with the outermost exception; a null exception gives
            // an empty sequence.
            for (Exception ex = entity; ex != null; ex = ex.InnerException)
            {
                yield return ex;
            }

            yield break;
        }
        /// <summary>
        /// 获取去除包装后的异常
        /// </summary>
        /// <param name="exception"></param>
        /// <returns></returns>
        public static Exception GetActualException(this Exception exception) => exception.GetExceptionChain().FirstOrDefault((ex) => 
        {
            // Picks the first non-wrapper level, outermost first: a BadImageFormatException
            // wrapping an IOException yields the IOException. If every level is a wrapper, the
            // original exception is returned.
            return !wrapperExceptionTypes.Any((Type type) => 
            {
                return type.IsAssignableFrom(ex.GetType());
            });
        }) ?? exception;


        public static List<Dictionary<string, string>> GetPropertyInfo(this Exception entity)
        {
            // Public instance properties declared on Exception itself, used to keep Message, Data
            // and similar base members out of each result.
            var cdGets = typeof(Exception).GetTypeInfo().GetProperties(BindingFlags.Public | BindingFlags.Instance);

            // Produces one dictionary per chain level, in the same outermost-first order.
            return entity.GetExceptionChain().Select<Exception, Dictionary<string, string>>((Exception exception) =>
            {
                var properties = from p in exception.GetType().GetTypeInfo().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                                 where p.CanRead
                                 where !cdGets.Any(baseProperty => baseProperty.Name == p.Name)
                                 where p.PropertyType.GetTypeInfo().IsPrimitive || valuePropertyTypes.Contains(p.PropertyType)
                                 select p;

                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                foreach (PropertyInfo p in properties)
                {
                    try
                    {
                        // A getter that throws is skipped, and null values are left out rather
                        // than stored as empty text.
                        object value = p.GetValue(exception);
                        if (value != null)
                            dictionary[p.Name] = value.ToString();
                    }
                    catch (Exception)
                    {
                    }
                }
                return dictionary;
            }).ToList<Dictionary<string, string>>();
        }

        /// <summary>
        /// 以字典获取错误信息
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public static List<Dictionary<string, string>> GetDataInfo(this Exception entity)
        {
            return entity.GetExceptionChain().Select<Exception, Dictionary<string, string>>((Exception exception) => 
            {
                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                foreach (object key in exception.Data.Keys)
                {
                    try
                    {
                        string text = key.ToString();
                        // Skips the cached trace written by GetStackTraceText and any key whose
                        // runtime type is not string or a base of it.
                        if (text != "StackTrace" && key.GetType().IsAssignableFrom(typeof(String)))
                        {
                            object value = exception.Data[key];
                            // A null value makes ToString throw; the catch below drops that entry
                            // and the loop goes on.
                            dictionary[text] = value.ToString();
                        }
                    }
                    catch
                    {
                    }
                }
                return dictionary;
            }).ToList<Dictionary<string, string>>();
        }


        #region Store stack info
        /// <summary>
        /// Any failure during lookup or formatting yields a one-line failure message instead, so
        /// one bad frame does not abort a whole trace.
        /// </summary>
        public static string FormatFrame(this StackFrame frame)
        {
            try
            {
                var method = frame.GetMethod();
                var jsonHint = string.Empty;
                try
                {
                    // Methods carrying LuaMethodAttribute get a hint with the metadata token as
                    // eight lowercase hex digits, e.g. 0x0600002A gives "Lua : 0600002a". An
                    // InvalidOperationException from the lookup leaves the hint empty.
                    if (method.TryGetDecoratedAttribute<LuaMethodAttribute>(out var attribute))
                        jsonHint = $"Lua : {method.MetadataToken.ToString("X8").ToLower()}";

                }
                catch (InvalidOperationException) { }

                return string.Format(STACK_WITH_FRAME_INFO,
                                                 frame.GetFileName(),
                                                 method?.Name ?? "未知",
                                                 frame.GetFileLineNumber(),
                                                 frame.GetILOffset(),
                                                 method?.Module.FullyQualifiedName ?? "未知",
                                                 method?.DeclaringType?.FullName ?? "未知",
                                                 method?.ToString() ?? "未知",
                                                 jsonHint);
            }
            catch (Exception ex)
            {
                return string.Format("-- GetMethodInfo failed : {0} --", ex.Message);
            }
        }

        /// <summary>
        /// 生 成 全 部 堆 栈
        /// </summary>
        /// <param name="trace"></param>
        /// <returns></returns>
        public static string FormatStackTrace(StackTrace trace)
        {
            // GetFrames can return null, in which case a fixed placeholder replaces the frame
            // list.
            var frames = trace.GetFrames();
            var stackInfo = frames != null
                ? string.Join(Environment.NewLine, frames.Select(frame => frame.FormatFrame()))
                : "未 能 生 成 堆 栈 信 息";

            return string.Format("【StackTrace】\r\n{0}", stackInfo);
        }

        /// <summary>
        /// 生成错误信息
        /// </summary>
        /// <param name="exception"></param>
        /// <returns></returns>
        public static string GetStackTraceText(this Exception exception)
        {
            // A cached trace is returned as is, so repeated calls do not rebuild it; a null cached
            // value gives an empty string.
            if (exception.Data.Contains("StackTrace"))
            {
                return exception.Data["StackTrace"]?.ToString() ?? string.Empty;
            }

            // Passing true requests file names and line numbers where symbols exist; the result is
            // stored for later calls.
            StackTrace st = new StackTrace(exception, true);
            var error = FormatStackTrace(st);
            exception.Data["StackTrace"] = error;

            return error;
        }
        #endregion

    }
}

/*
 * Collects many tiny stateless static helpers, each a single expression: reference casts that
 * throw InvalidCastException on a mismatch, as-conversions that yield null instead, array
 * allocators, array lengths widened to nuint, comparisons, increments, numeric conversions, resets
 * through ref parameters and fixed RuntimeTypeHandle lookups. None reads or writes shared state,
 * so they can be called in any order and from any thread without affecting each other.
 */
using System;
namespace IxdaRex
{
    internal sealed class StoreEventArgs
    {
        /// <summary>
        /// Uses the PropertyInfo inequality operator: two nulls give false, a null against a
        /// property gives true.
        /// </summary>
        internal static bool IncreaseConfig(System.Reflection.PropertyInfo left, System.Reflection.PropertyInfo right)
        {
            return left != right;
        }
    }
    internal sealed class StoreInvoker
    {
        /// <summary>
        /// A null value passes through as null; any other delegate or object type throws
        /// InvalidCastException, even with a matching signature.
        /// </summary>
        internal static Action<PackageFactory> IncreaseConfig(object value)
        {
            return (Action<PackageFactory>)value;
        }
    }
    internal sealed class StoreManager
    {
        /// <summary>
        /// Equal only when both the X and the Y coordinates match.
        /// </summary>
        internal static bool IncreaseConfig(CoreGraphics.CGPoint left, CoreGraphics.CGPoint right)
        {
            return left == right;
        }
    }
    internal sealed class StoreResolver
    {
        /// <summary>
        /// Throws InvalidCastException when value holds anything other than a ToolboxStream.
        /// </summary>
        internal static ToolboxStream IncreaseConfig(object value)
        {
            return (ToolboxStream)value;
        }
    }
    internal sealed class StoreSet
    {
        /// <summary>
        /// Clears the caller's own variable, so afterwards its HasValue is false.
        /// </summary>
        internal static void IncreaseConfig(ref int? value)
        {
            value = null;
        }
    }
    internal sealed class StoreSite
    {
        /// <summary>
        /// A Length of 3 gives 3 and an empty array 0; a null array throws NullReferenceException.
        /// </summary>
        internal static nuint IncreaseConfig(System.Reflection.PropertyInfo[] items)
        {
            return (nuint)items.Length;
        }
    }
    internal sealed class StreamOptions
    {
        /// <summary>
        /// Truncates toward zero, so 2.9 gives 2 and -2.9 gives -2.
        /// </summary>
        internal static nint IncreaseConfig(nfloat value)
        {
            return (nint)value;
        }
    }
    internal sealed class StreamQueue
    {
        /// <summary>
        /// Gives the same handle every call; Type.GetTypeFromHandle turns it back into
        /// System.Double.
        /// </summary>
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(double).TypeHandle;
        }
    }
    internal sealed class StreamResolver
    {
        /// <summary>
        /// Every slot starts null; a count of 0 gives an empty array and a negative count throws
        /// OverflowException.
        /// </summary>
        internal static Newtonsoft.Json.JsonConverter[] IncreaseConfig(int count)
        {
            return new Newtonsoft.Json.JsonConverter[count];
        }
    }
    internal sealed class StreamSerializer
    {
        /// <summary>
        /// Yields null for null or non-element input instead of throwing.
        /// </summary>
        internal static AngleSharp.Dom.Html.IHtmlElement IncreaseConfig(object value)
        {
            return value as AngleSharp.Dom.Html.IHtmlElement;
        }
    }
    internal sealed class StreamService
    {
        /// <summary>
        /// Adds exactly one, so 2.5 gives 3.5; decimal.MaxValue throws OverflowException.
        /// </summary>
        internal static decimal IncreaseConfig(decimal value)
        {
            return value + 1;
        }
    }
    internal sealed class StreamStream
    {
        /// <summary>
        /// Goes through Json.NET's implicit conversion, producing a JValue that wraps the string.
        /// </summary>
        internal static Newtonsoft.Json.Linq.JToken IncreaseConfig(string value)
        {
            return (Newtonsoft.Json.Linq.JToken)value;
        }
    }
    internal sealed class StreamTable
    {
        /// <summary>
        /// Two nulls compare equal and give false; any null against a constructor gives true.
        /// </summary>
        internal static bool IncreaseConfig(System.Reflection.ConstructorInfo left, System.Reflection.ConstructorInfo right)
        {
            return left != right;
        }
    }
    internal sealed class StubDictionary
    {
        /// <summary>
        /// Converts the managed string to a Foundation NSString through that type's conversion
        /// operator.
        /// </summary>
        internal static Foundation.NSString IncreaseConfig(string value)
        {
            return (Foundation.NSString)value;
        }
    }
    internal sealed class StubFactory
    {
        /// <summary>
        /// Yields null when value is null or not a SummaryProxy, never an exception.
        /// </summary>
        internal static Seldevel.Model.SummaryProxy IncreaseConfig(object value)
        {
            return value as Seldevel.Model.SummaryProxy;
        }
    }
    internal sealed class StubInfo
    {
        /// <summary>
        /// Clears the caller's nullable nuint variable through the ref, leaving HasValue false.
        /// </summary>
        internal static void IncreaseConfig(ref nuint? value)
        {
            value = null;
        }
    }
    internal sealed class StubList
    {
        /// <summary>
        /// Sets the caller's nullable RangeMode to null, so no enum value remains selected.
        /// </summary>
        internal static void IncreaseConfig(ref AddinFactory.RangeMode? value)
        {
            value = null;
        }
    }
    internal sealed class StubOptions
    {
        /// <summary>
        /// Gives the runtime handle of AngleSharp.Configuration, identical on every call.
        /// </summary>
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(AngleSharp.Configuration).TypeHandle;
        }
    }
    internal sealed class StubProvider
    {
        /// <summary>
        /// Widening and exact: -5 gives -5 and 32767 gives 32767 on both 32- and 64-bit.
        /// </summary>
        internal static nint IncreaseConfig(short value)
        {
            return (nint)value;
        }
    }
    internal sealed class StubSet
    {
        /// <summary>
        /// A null value passes through; a delegate of any other type throws InvalidCastException.
        /// </summary>
        internal static Action<string> IncreaseConfig(object value)
        {
            return (Action<string>)value;
        }
    }
    internal sealed class StubTable
    {
        /// <summary>
        /// Throws InvalidCastException unless value is a MetaSettingOptionAttribute or null.
        /// </summary>
        internal static MetaUI.MetaSettingOptionAttribute IncreaseConfig(object value)
        {
            return (MetaUI.MetaSettingOptionAttribute)value;
        }
    }
    internal sealed class StubType
    {
        /// <summary>
        /// Casts to a BouncyCastle key pair; a mismatched type throws InvalidCastException.
        /// </summary>
        internal static Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair IncreaseConfig(object value)
        {
            return (Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair)value;
        }
    }
    internal sealed class SymbolCollection
    {
        /// <summary>
        /// Delegate types never convert to each other, so a lambda stored as another void delegate
        /// type with the same signature still throws here.
        /// </summary>
        internal static ComponentToken IncreaseConfig(object value)
        {
            return (ComponentToken)value;
        }
    }
    internal sealed class SymbolLayout
    {
        /// <summary>
        /// 5 minus 8 gives -3; in an unchecked context overflow wraps instead of throwing.
        /// </summary>
        internal static nint IncreaseConfig(nint left, nint right)
        {
            return left - right;
        }
    }
    internal sealed class SymbolLoader
    {
        /// <summary>
        /// Slots start at their default value; a negative count throws OverflowException.
        /// </summary>
        internal static EditorScope[] IncreaseConfig(int count)
        {
            return new EditorScope[count];
        }
    }
    internal sealed class SymbolManager
    {
        /// <summary>
        /// Null passes through; an Action with different argument types throws
        /// InvalidCastException.
        /// </summary>
        internal static Action<Seldevel.ScriptedDOMPage.RangeControlHtmlElement, float> IncreaseConfig(object value)
        {
            return (Action<Seldevel.ScriptedDOMPage.RangeControlHtmlElement, float>)value;
        }
    }
    internal sealed class SymbolStack
    {
        /// <summary>
        /// Casts to the Guid-taking callback; a mismatched delegate type throws
        /// InvalidCastException.
        /// </summary>
        internal static DockingPaneCollection IncreaseConfig(object value)
        {
            return (DockingPaneCollection)value;
        }
    }
    internal sealed class TemplateFactory
    {
        /// <summary>
        /// Non-exception input gives null rather than throwing, unlike TemplateSettings.
        /// </summary>
        internal static Exception IncreaseConfig(object value)
        {
            return value as Exception;
        }
    }
    internal sealed class TemplateManager
    {
        /// <summary>
        /// Allocates count slots, each at default; count 0 gives an empty array.
        /// </summary>
        internal static FormEditor<int>[] IncreaseConfig(int count)
        {
            return new FormEditor<int>[count];
        }
    }
    internal sealed class TemplateOptions
    {
        /// <summary>
        /// Reads the FieldInfo array length as nuint; null input throws NullReferenceException.
        /// </summary>
        internal static nuint IncreaseConfig(System.Reflection.FieldInfo[] items)
        {
            return (nuint)items.Length;
        }
    }
    internal sealed class TemplateSettings
    {
        /// <summary>
        /// Throws InvalidCastException on non-exception input, unlike TemplateFactory which yields
        /// null.
        /// </summary>
        internal static Exception IncreaseConfig(object value)
        {
            return (Exception)value;
        }
    }
    internal sealed class TemplateStack
    {
        /// <summary>
        /// Strict comparison, so equal values give false, and so does NaN on either side.
        /// </summary>
        internal static bool IncreaseConfig(nfloat left, nfloat right)
        {
            return left > right;
        }
    }
    internal sealed class TemplateTree
    {
        /// <summary>
        /// Gives the handle of IntPtr, the same on every call.
        /// </summary>
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(IntPtr).TypeHandle;
        }
    }
    internal sealed class TextFileAttribute
    {
        /// <summary>
        /// Allocates count slots that each start at default.
        /// </summary>
        internal static FormEditor<Action>[] IncreaseConfig(int count)
        {
            return new FormEditor<Action>[count];
        }
    }
    internal sealed class TextFileContext
    {
        /// <summary>
        /// Gives the handle of the non-generic System.Collections.IEnumerable interface.
        /// </summary>
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(System.Collections.IEnumerable).TypeHandle;
        }
    }
    internal sealed class TextFileConverter
    {
        /// <summary>
        /// Gives the handle of TimeSpan, identical on every call.
        /// </summary>
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(TimeSpan).TypeHandle;
        }
    }
    internal sealed class TextFileEventArgs
    {
        /// <summary>
        /// Gives the handle of WindowContext, identical on every call.
        /// </summary>
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(WindowContext).TypeHandle;
        }
    }
    internal sealed class TextFileFactory
    {
        /// <summary>
        /// Null parts count as empty, so a, null and c give ac.
        /// </summary>
        internal static string IncreaseConfig(string first, string second, string third)
        {
            return first + second + third;
        }
    }
    internal sealed class TextFileManager
    {
        /// <summary>
        /// Non-string input, including a boxed number, yields null rather than throwing.
        /// </summary>
        internal static string IncreaseConfig(object value)
        {
            return value as string;
        }
    }
    internal sealed class TextFileStream
    {
        /// <summary>
        /// Converts a Foundation NSString to a managed string through its explicit conversion.
        /// </summary>
        internal static string IncreaseConfig(Foundation.NSString value)
        {
            return (string)value;
        }
    }
    internal sealed class TextFileTable
    {
        /// <summary>
        /// Reads the ConditionResolver array length as nuint; an empty array gives 0.
        /// </summary>
        internal static nuint IncreaseConfig(VectorConverter.ConditionResolver[] items)
        {
            return (nuint)items.Length;
        }
    }
    internal sealed class TextFileTree
    {
        /// <summary>
        /// Every slot starts as DateTime.MinValue; a negative count throws OverflowException.
        /// </summary>
        internal static DateTime[] IncreaseConfig(int count)
        {
            return new DateTime[count];
        }
    }
    internal sealed class Toolbar
    {
        /// <summary>
        /// Reads the sort-descriptor array length as nuint for native count parameters.
        /// </summary>
        internal static nuint IncreaseConfig(Foundation.NSSortDescriptor[] items)
        {
            return (nuint)items.Length;
        }
    }
    internal sealed class ToolbarDictionary
    {
        /// <summary>
        /// Ordinal and case-sensitive, so a against A gives true while two nulls give false.
        /// </summary>
        internal static bool IncreaseConfig(string left, string right)
        {
            return left != right;
        }
    }
    internal sealed class ToolbarFactory
    {
        /// <summary>
        /// Throws InvalidCastException unless value is a ToolbarQueue.
        /// </summary>
        internal static ToolbarQueue IncreaseConfig(object value)
        {
            return (ToolbarQueue)value;
        }
    }
    internal sealed class ToolbarManager
    {
        /// <summary>
        /// NaN, infinity or values beyond decimal range throw OverflowException.
        /// </summary>
        internal static decimal IncreaseConfig(double value)
        {
            return (decimal)value;
        }
    }
    internal sealed class ToolbarSerializer
    {
        /// <summary>
        /// Yields null unless value is a TargetInvocationException, never an exception.
        /// </summary>
        internal static System.Reflection.TargetInvocationException IncreaseConfig(object value)
        {
            return value as System.Reflection.TargetInvocationException;
        }
    }
    internal sealed class ToolbarSet
    {
        /// <summary>
        /// Null passes through; a delegate over another argument type throws InvalidCastException.
        /// </summary>
        internal static Action<Seldevel.Model.IHost> IncreaseConfig(object value)
        {
            return (Action<Seldevel.Model.IHost>)value;
        }
    }
    internal sealed class ToolbarStack
    {
        /// <summary>
        /// Reads the AngleSharp node array length as nuint; null input throws
        /// NullReferenceException.
        /// </summary>
        internal static nuint IncreaseConfig(AngleSharp.Dom.INode[] items)
        {
            return (nuint)items.Length;
        }
    }
    internal sealed class ToolbarToken
    {
        /// <summary>
        /// Null passes through; any other delegate type throws InvalidCastException.
        /// </summary>
        internal static Action<ActionInfo> IncreaseConfig(object value)
        {
            return (Action<ActionInfo>)value;
        }
    }
    internal sealed class ToolboxAttribute
    {
        /// <summary>
        /// 41 gives 42; at nint.MaxValue an unchecked context wraps to nint.MinValue.
        /// </summary>
        internal static nint IncreaseConfig(nint value)
        {
            return value + 1;
        }
    }
    internal sealed class ToolboxHelper
    {
        /// <summary>
        /// The delegate declares no variance, so a DatabaseSerializer over ControlStack throws
        /// InvalidCastException here.
        /// </summary>
        internal static DatabaseSerializer<StreamList> IncreaseConfig(object value)
        {
            return (DatabaseSerializer<StreamList>)value;
        }
    }
    internal sealed class ToolboxInfo
    {
        /// <summary>
        /// Allocates count interface slots, each starting null.
        /// </summary>
        internal static Seldevel.Persistence.ISessionSnapshot[] IncreaseConfig(int count)
        {
            return new Seldevel.Persistence.ISessionSnapshot[count];
        }
    }
    internal sealed class ToolboxInvoker
    {
        /// <summary>
        /// Throws InvalidCastException unless value is a StubResolver.
        /// </summary>
        internal static StubResolver IncreaseConfig(object value)
        {
            return (StubResolver)value;
        }
    }
    internal sealed class ToolboxLayout
    {
        /// <summary>
        /// Uses NLog's string conversion, which builds a SimpleLayout from the layout text.
        /// </summary>
        internal static NLog.Layouts.Layout IncreaseConfig(string value)
        {
            return (NLog.Layouts.Layout)value;
        }
    }
    internal sealed class ToolboxResolver
    {
        /// <summary>
        /// Inclusive, so two equal spans give true.
        /// </summary>
        internal static bool IncreaseConfig(TimeSpan left, TimeSpan right)
        {
            return left <= right;
        }
    }
    internal sealed class ToolboxSite
    {
        /// <summary>
        /// Resets the caller's pair to default: key 0 and a default value.
        /// </summary>
        internal static void IncreaseConfig(ref System.Collections.Generic.KeyValuePair<ushort, EditorScope> value)
        {
            value = new System.Collections.Generic.KeyValuePair<ushort, EditorScope>();
        }
    }
    internal sealed class TreeNodeContext
    {
        /// <summary>
        /// Throws InvalidCastException unless value is a SelectionHelper.
        /// </summary>
        internal static SelectionHelper IncreaseConfig(object value)
        {
            return (SelectionHelper)value;
        }
    }
    internal sealed class TreeNodeEventArgs
    {
        /// <summary>
        /// Where nfloat is 32-bit, double precision is narrowed to float.
        /// </summary>
        internal static nfloat IncreaseConfig(double value)
        {
            return (nfloat)value;
        }
    }
    internal sealed class TreeNodeQueue
    {
        /// <summary>
        /// Null passes through; a delegate with arguments throws InvalidCastException.
        /// </summary>
        internal static Action IncreaseConfig(object value)
        {
            return (Action)value;
        }
    }
    internal sealed class TreeNodeResolver
    {
        /// <summary>
        /// Compares numeric value, so 1.0 against 1.00 gives false since they are equal.
        /// </summary>
        internal static bool IncreaseConfig(decimal left, decimal right)
        {
            return left < right;
        }
    }
    internal sealed class TreeNodeSerializer
    {
        /// <summary>
        /// Throws InvalidCastException unless value is a CommandEditor.
        /// </summary>
        internal static CommandEditor IncreaseConfig(object value)
        {
            return (CommandEditor)value;
        }
    }
    internal sealed class TreeNodeService
    {
        /// <summary>
        /// Gives the handle of DeploymentConverter, identical on every call.
        /// </summary>
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(DeploymentConverter).TypeHandle;
        }
    }
    internal sealed class TreeNodeStack
    {
        /// <summary>
        /// Casts to the aggregation-state callback; another delegate type throws
        /// InvalidCastException.
        /// </summary>
        internal static DialogManager IncreaseConfig(object value)
        {
            return (DialogManager)value;
        }
    }
    internal sealed class TreeNodeTable
    {
        /// <summary>
        /// Gives the handle of MetaUI.MetaSettingIgnoreAttribute, identical on every call.
        /// </summary>
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(MetaUI.MetaSettingIgnoreAttribute).TypeHandle;
        }
    }
    internal sealed class TreeNodeToken
    {
        /// <summary>
        /// The result comes wholly from FunctionHelper.CopyResource applied to both arguments.
        /// </summary>
        internal static bool IncreaseConfig(FunctionHelper left, FunctionHelper right)
        {
            return FunctionHelper.CopyResource(left, right);
        }
    }
    internal sealed class TreeNodeTree
    {
        /// <summary>
        /// Yields null when value is not a ContextEventArgs.
        /// </summary>
        internal static ContextEventArgs IncreaseConfig(object value)
        {
            return value as ContextEventArgs;
        }
    }
    internal sealed class VectorDictionary
    {
        /// <summary>
        /// Yields null when value is not a Foundation NSNumber.
        /// </summary>
        internal static Foundation.NSNumber IncreaseConfig(object value)
        {
            return value as Foundation.NSNumber;
        }
    }
    internal sealed class VectorHelper
    {
        /// <summary>
        /// Yields null when value is not a CommandAttribute.
        /// </summary>
        internal static CommandAttribute IncreaseConfig(object value)
        {
            return value as CommandAttribute;
        }
    }
    internal sealed class VectorQueue
    {
        /// <summary>
        /// Null passes through; other delegate types throw InvalidCastException.
        /// </summary>
        internal static Action<Uri> IncreaseConfig(object value)
        {
            return (Action<Uri>)value;
        }
    }
    internal sealed class VectorSet
    {
        /// <summary>
        /// Null passes through; other delegate types throw InvalidCastException.
        /// </summary>
        internal static Action<IconDesigner> IncreaseConfig(object value)
        {
            return (Action<IconDesigner>)value;
        }
    }
    internal sealed class ViewInfo
    {
        /// <summary>
        /// Gives the handle of System.String, identical on every call.
        /// </summary>
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(string).TypeHandle;
        }
    }
    internal sealed class ViewProvider
    {
        /// <summary>
        /// A JArray or JValue yields null, since only JObject matches.
        /// </summary>
        internal static Newtonsoft.Json.Linq.JObject IncreaseConfig(object value)
        {
            return value as Newtonsoft.Json.Linq.JObject;
        }
    }
    internal sealed class WindowAttribute
    {
        /// <summary>
        /// Throws InvalidCastException when value holds a different type.
        /// </summary>
        internal static EditorScope IncreaseConfig(object value)
        {
            return (EditorScope)value;
        }
    }
    internal sealed class WindowCollection
    {
        /// <summary>
        /// BigInteger has no fixed limit, so adding one never overflows.
        /// </summary>
        internal static System.Numerics.BigInteger IncreaseConfig(System.Numerics.BigInteger value)
        {
            return value + 1;
        }
    }
    internal sealed class WindowDesigner
    {
        /// <summary>
        /// Yields null when value is not a Seldevel.Utils.Enumeration.
        /// </summary>
        internal static Seldevel.Utils.Enumeration IncreaseConfig(object value)
        {
            return value as Seldevel.Utils.Enumeration;
        }
    }
    internal sealed class WindowDictionary
    {
        /// <summary>
        /// Needs exactly this constructed delegate type; one over StreamList throws
        /// InvalidCastException.
        /// </summary>
        internal static DatabaseSerializer<ControlStack> IncreaseConfig(object value)
        {
            return (DatabaseSerializer<ControlStack>)value;
        }
    }
    internal sealed class WindowEventArgs
    {
        /// <summary>
        /// Null passes through; other delegate types throw InvalidCastException.
        /// </summary>
        internal static Action<bool> IncreaseConfig(object value)
        {
            return (Action<bool>)value;
        }
    }
    internal sealed class WindowLayout
    {
        /// <summary>
        /// Where nfloat is 32-bit, 16777217 rounds to 16777216.
        /// </summary>
        internal static nfloat IncreaseConfig(int value)
        {
            return (nfloat)value;
        }
    }
    internal sealed class WindowManager
    {
        /// <summary>
        /// Reads the string array length as nuint; null input throws NullReferenceException.
        /// </summary>
        internal static nuint IncreaseConfig(string[] items)
        {
            return (nuint)items.Length;
        }
    }
    internal sealed class WindowScope
    {
        /// <summary>
        /// Gives the handle of Jint.Native.JsValue, identical on every call.
        /// </summary>
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(Jint.Native.JsValue).TypeHandle;
        }
    }
    internal sealed class WindowType
    {
        /// <summary>
        /// Compares raw pointer values, so IntPtr.Zero against itself gives false.
        /// </summary>
        internal static bool IncreaseConfig(IntPtr left, IntPtr right)
        {
            return left != right;
        }
    }
    internal sealed class XmlFile
    {
        /// <summary>
        /// Null passes through; a plain EventHandler throws InvalidCastException.
        /// </summary>
        internal static EventHandler<BitmapSet> IncreaseConfig(object value)
        {
            return (EventHandler<BitmapSet>)value;
        }
    }
    internal sealed class XmlFileAttribute
    {
        /// <summary>
        /// Truncates toward zero, so 3.7 gives 3 and -3.7 gives -3.
        /// </summary>
        internal static long IncreaseConfig(nfloat value)
        {
            return (long)value;
        }
    }
    internal sealed class XmlFileEditor
    {
        /// <summary>
        /// Yields null when value is not an Editor.
        /// </summary>
        internal static Editor IncreaseConfig(object value)
        {
            return value as Editor;
        }
    }
    internal sealed class XmlFileHelper
    {
        /// <summary>
        /// Throws InvalidCastException unless value is a DatabaseSet.
        /// </summary>
        internal static DatabaseSet IncreaseConfig(object value)
        {
            return (DatabaseSet)value;
        }
    }
    internal sealed class XmlFileList
    {
        /// <summary>
        /// Yields null when value is not an ExceptionBundle.
        /// </summary>
        internal static Seldevel.ExceptionManagement.ExceptionBundle IncreaseConfig(object value)
        {
            return value as Seldevel.ExceptionManagement.ExceptionBundle;
        }
    }
    internal sealed class XmlFileStack
    {
        /// <summary>
        /// Throws InvalidCastException unless value is a LineSettings.
        /// </summary>
        internal static LineSettings IncreaseConfig(object value)
        {
            return (LineSettings)value;
        }
    }
    internal sealed class XmlFileTable
    {
        /// <summary>
        /// Yields null when value is not a DialogService.
        /// </summary>
        internal static DialogService IncreaseConfig(object value)
        {
            return value as DialogService;
        }
    }
    internal sealed class XmlFileTree
    {
        /// <summary>
        /// Yields null when value is not a SymbolResolver.
        /// </summary>
        internal static SymbolResolver IncreaseConfig(object value)
        {
            return value as SymbolResolver;
        }
    }
    internal sealed class XmlFileType
    {
        /// <summary>
        /// Gives the handle of System.Collections.BitArray, identical on every call.
        /// </summary>
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(System.Collections.BitArray).TypeHandle;
        }
    }
}

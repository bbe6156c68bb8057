/*
 * Runs page scripts on the server with the Jint JavaScript engine and passes page requests and
 * responses either locally or through remoting. ProjectInfo owns one engine. It seeds the engine
 * with host functions and preset values, records each stepped statement's location for error text,
 * and rebuilds the engine when a new view is appended to the accumulated script.
 * ScreenServer.GetPage turns a request into script globals, has a TreeNodeLoader render the page
 * and fills a TreeNodeEditor response. Request and response types flatten their object properties
 * to JSON strings before serializing and rebuild them afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.Linq;
using AngleSharp.Dom.Html;
using Jint;
using Jint.Native;
using Jint.Parser;
using Jint.Runtime.Debugger;
using MetaUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using IxdaRex;
using Remoting;
using ScreenService;

namespace IxdaRex
{
    public static class AspectSite
    {
        /// <summary>
        /// Stores the id as decimal text in the "b-id" attribute so GetButtonId can read it back,
        /// for example 42 becomes "42".
        /// </summary>
        public static void SetButtonId(this IHtmlElement elem, int buttonID)
        {
            elem.SetAttribute("b-id", buttonID.ToString());
        }
        /// <summary>
        /// int.Parse throws if the attribute is absent or not an integer, so call this only on
        /// elements that went through SetButtonId.
        /// </summary>
        public static int GetButtonId(this IHtmlElement elem)
        {
            string strVal = elem.GetAttribute("b-id");
            return int.Parse(strVal);
        }
    }

    public sealed class ViewInvoker : Exception
    {
        public ViewInvoker() { }
        public ViewInvoker(string message) : base(message) { }
        public ViewInvoker(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Stores information necessary for server-side execution of Javascript
    /// </summary>
    public sealed partial class ProjectInfo
    {
        /// <summary>
        /// Must be assigned before any ProjectInfo is constructed, because the constructor throws
        /// while it is null. Each engine also exposes it to scripts as the global "Component".
        /// </summary>
        static public string managerMap = null;
        public ParserOptions ParserOptions = new ParserOptions();
        private string _engineName = String.Empty;
        /// <summary>
        /// Kept so Initialize can copy these values into every newly created engine; without this
        /// list, values set through SetValue would be lost when CurrentComponent rebuilds the
        /// engine.
        /// </summary>
        public Dictionary<string, object> PresetValues = new Dictionary<string, object>();
        public List<string> ViewHistory = new List<string>();
        /// <summary>
        /// Holds the accumulated script text that GetLineAt splits into lines and that
        /// CurrentComponent extends and re-executes.
        /// </summary>
        private string ComponentMap = String.Empty;

        private bool _DebugEnabled;
        public bool DebugEnabled { get { return _DebugEnabled; } set { _DebugEnabled = value; } }

        private IEnumerable<Type> _AllowedAssemblies;
        public IEnumerable<Type> AllowedAssemblies { get { return _AllowedAssemblies; } set { _AllowedAssemblies = value; } }

        private Action<Options> _OnConfigure;
        public Action<Options> OnConfigure { get { return _OnConfigure; } set { _OnConfigure = value; } }

        public string EngineName { get { return _engineName; } set { _engineName = value; } }

        /// <summary>
        /// Defaults to GetLineAt and is called by LogErrorHandler to append the source text of the
        /// failing line; replacing it changes only that error text.
        /// </summary>
        public Func<int, string> LineProvider;

        public ProjectInfo(Action<Options> onConfig = null, IEnumerable<Type> allowedAssemblies = null, bool debugEnabled = false)
        {
            if (IxdaRex.ProjectInfo.managerMap == null)
                throw new System.Exception("View discovery directory not set");
            
            _DebugEnabled = debugEnabled;
            _AllowedAssemblies = allowedAssemblies;
            _OnConfigure = onConfig;
            LineProvider = GetLineAt;

            Initialize();
        }

        /// <summary>
        /// Writes the value both to PresetValues, overwriting any earlier value of the same name,
        /// and to the current engine. Returning this lets callers chain calls.
        /// </summary>
        public ProjectInfo SetValue(string name, object presetValue)
        {
            if (PresetValues.ContainsKey(name))
                PresetValues[name] = presetValue;
            else
                PresetValues.Add(name, presetValue);

            JintEngine.SetValue(name, presetValue);
            return this;
        }

        /// <summary>
        /// Replaces any previous engine, so all earlier script state is discarded. Only the host
        /// globals below and PresetValues are carried over.
        /// </summary>
        public void Initialize()
        {
            JintEngine = new Jint.Engine(OnJintConfigure);

            // The Step handler fires only because OnJintConfigure turns on debug mode.
            JintEngine.Step += StepNotify;


            // Scripts can call break(x) to stop in an attached .NET debugger; without a debugger
            // the call does nothing.
            JintEngine.SetValue("break", new Action<object>(break_callback));
            JintEngine.SetValue("print", new Action<string>(Console.WriteLine));

            // Exposes the time-span helpers to scripts as the global AspNet.
            JintEngine.SetValue("AspNet", new ScriptEngine.JavascriptHelper());

            JintEngine.SetValue("Component", ProjectInfo.managerMap);
            foreach (var kvp in PresetValues)
                JintEngine.SetValue(kvp.Key, kvp.Value);
        }

        /// <summary>
        /// Records the location of every executed statement for CurrentLineNum and error messages.
        /// Returning Into keeps the engine stepping into each following statement, so every
        /// statement reaches this handler.
        /// </summary>
        StepMode StepNotify(object sender, DebugInformation info)
        {
            _lastSN = info.CurrentStatement.Location;
            return StepMode.Into;
        }

        private Location _lastSN;
        /// <summary>
        /// Returns -1 until the first statement has been stepped.
        /// </summary>
        public int CurrentLineNum { get { return (_lastSN?.Start.Line) ?? -1; } }


        private Jint.Engine _JintEngine = null;
        public Jint.Engine JintEngine { get { return _JintEngine; } private set { _JintEngine = value; } }

        void break_callback(object val)
        {
            if (Debugger.IsAttached)
                Debugger.Break();
        }

        public string GetLineAt(int line)
        {
            var scriptText = ComponentMap.Replace("\r","");
            var lines = scriptText.Split(Environment.NewLine.ToCharArray());
            if (line <= lines.Count() && line > 0)
                return lines[line - 1];
            return String.Empty;
        }

        /// <summary>
        /// Uses the inner exception's message when there is one. The location comes from the
        /// engine's last syntax node, or from the last stepped statement. The result might read
        /// "Error boom: desc (3:5) &gt;&gt;x = y;". Each call appends a line to
        /// exception.Data["err"], so repeated errors accumulate there.
        /// </summary>
        private bool LogErrorHandler(Exception exception, string description)
        {
            var message = exception.Message;
            if (exception.InnerException != null)
                message = exception.InnerException.Message;

            message = String.Format("Error {0}: {1}", message, description);

            var position = JintEngine?.GetLastSyntaxNode()?.Location ?? _lastSN;
            if (position != null)
                message = String.Format("{0} ({1}:{2}) >>{3}", message, position.Start.Line, position.Start.Column, LineProvider(position.Start.Line));

            exception.Data["err"] = (exception.Data["err"]?.ToString() ?? String.Empty) + message + Environment.NewLine;

            return true;
        }

        /// <summary>
        /// Records the view as the base script only when nothing has been loaded yet. The given
        /// text is executed every time, on the current engine, without resetting it.
        /// </summary>
        public ProjectInfo RebuildCache(string newView)
        {
            if (ViewHistory.Count == 0)
            {
                ViewHistory.Add(newView);
                ComponentMap = newView;
            }
            return Execute(newView);
        }

        /// <summary>
        /// A view already in the history is re-executed alone on the current engine. A new view
        /// after the first is appended to ComponentMap with "../" between them, so "A" then "B"
        /// gives "A../B". The engine is then rebuilt and the whole combined text executed. The very
        /// first view is stored and executed directly.
        /// </summary>
        public ProjectInfo CurrentComponent(string newView)
        {
            if (ViewHistory.Count > 0)
            {
                if (ViewHistory.IndexOf(newView) >= 0)
                    return Execute(newView);
                else
                {
                    ViewHistory.Add(newView);
                    ComponentMap = ComponentMap + "../" + newView;
                    Initialize();
                    return Execute(ComponentMap);
                }
            }

            ComponentMap = newView;
            ViewHistory.Add(newView);
            return Execute(newView);
        }

        public JsValue GetLastJsRetValue()
        {
            return JintEngine.GetCompletionValue();
        }

        /// <summary>
        /// ParserOptions is passed on every run, so changes to it apply to later executions.
        /// </summary>
        public ProjectInfo Execute(string script)
        {
            JintEngine.Execute(script, ParserOptions);
            return this;
        }

        /// <summary>
        /// The caller's OnConfigure callback runs first, and CLR access and debug mode are applied
        /// after it. Each entry in AllowedAssemblies contributes its containing assembly, not just
        /// that type.
        /// </summary>
        void OnJintConfigure(Options options)
        {
            if (OnConfigure != null)
                OnConfigure(options);

            options.AllowClr();
            if (this.AllowedAssemblies != null)
                options.AllowClr(AllowedAssemblies.Select(f => f.Assembly).ToArray());

            options.DebugMode(true);
        }
    }
}
namespace ScriptEngine
{
    /// <summary>
    /// Exposed to page scripts as AspNet; both methods forward unchanged to an external time-span
    /// parser.
    /// </summary>
    public class JavascriptHelper
    {
        public JavascriptHelper() { }

        public string TimeSpanToDisplay(TimeSpan timeSpan)
        {
            return Seldevel.Utils.TimeSpanParser.TimeSpanToDisplay(timeSpan);
        }

        public TimeSpan TimeSpanFromString(string timeString)
        {
            return Seldevel.Utils.TimeSpanParser.TimeSpanFromString(timeString);
        }
    }
}
namespace IxdaRex
{
    [ConstructClass(ConstructType.All)]
    sealed public class TreeNodeEditor : IScreenResponse
    {
        string _html;
        string _traits;
        string _serializedSettings;
        string _workingState;
        public TreeNodeEditor() { }

        public string HTML { get { return _html; } set { _html = value; } }

        public string SerializedTraits { get { return _traits; } set { _traits = value; } }
        public string SerializedEditableSettings { get { return _serializedSettings; } set { _serializedSettings = value; } }
        public MetaSettings EditableSettings { get; set; }

        public string SerializedWorkingStateData { get => _workingState; set => _workingState = value; }
        public ExpandoObject WorkingStateData { get; set; }

        /// <summary>
        /// Call before sending; it turns the object properties into strings, and a null property
        /// becomes an empty string.
        /// </summary>
        public void BeforeSerialize()
        {
            if (this.WorkingStateData != null)
            {
                this.SerializedWorkingStateData = JsonConvert.SerializeObject(WorkingStateData, new ExpandoObjectConverter());
            }
            else
                this.SerializedWorkingStateData = String.Empty;

            if (this.EditableSettings != null)
                this.SerializedEditableSettings = this.EditableSettings.Serialize(false);
            else
                this.SerializedEditableSettings = String.Empty;
        }
        /// <summary>
        /// Reverses BeforeSerialize: an empty or null string turns the matching object property
        /// back to null.
        /// </summary>
        public void AfterDeserialize()
        {
            if (!String.IsNullOrEmpty(this.SerializedWorkingStateData))
                this.WorkingStateData = JsonConvert.DeserializeObject<ExpandoObject>(this.SerializedWorkingStateData, new ExpandoObjectConverter());
            else
                this.WorkingStateData = null;

            if (!String.IsNullOrEmpty(this.SerializedEditableSettings))
                this.EditableSettings = MetaSettings.Deserialize(this.SerializedEditableSettings);
            else
                this.EditableSettings = null;
        }
    }

    [ConstructClass(ConstructType.All)]
    sealed public class LineList : IScreenRequest
    {
        string _settings;
        string _workingState;
        string _params;
        public LineList() { }


        public string Page { get; set; }

        public string SerializedEditableSettings { get { return _settings; } set { _settings = value; } }
        public MetaSettings EditableSettings { get; set; }

        public string SerializedWorkingStateData { get => _workingState; set { _workingState = value; } }
        /// <summary>
        /// Starts as an empty object, so a request always has working state unless a caller clears
        /// it.
        /// </summary>
        public ExpandoObject WorkingStateData { get; set; } = new ExpandoObject();

        public string SerializedRequestParams { get { return _params; } set { _params = value; } }
        public ExpandoObject RequestParams { get; set; }

        public void BeforeSerialize()
        {
            if (this.WorkingStateData != null)
            {
                this.SerializedWorkingStateData = JsonConvert.SerializeObject(WorkingStateData, new ExpandoObjectConverter());
            }
            else
                this.SerializedWorkingStateData = String.Empty;

            if (this.RequestParams != null)
            {
                this.SerializedRequestParams = JsonConvert.SerializeObject(RequestParams, new ExpandoObjectConverter());
            }
            else
                this.SerializedRequestParams = String.Empty;

            if (this.EditableSettings != null)
                this.SerializedEditableSettings = this.EditableSettings.Serialize(false);
            else
                this.SerializedEditableSettings = String.Empty;
        }
        /// <summary>
        /// Unlike EditableSettings, working state and request parameters are left unchanged when
        /// their strings are empty. A fresh request therefore keeps its default empty working state
        /// and a null RequestParams.
        /// </summary>
        public void AfterDeserialize()
        {
            if (!String.IsNullOrEmpty(this.SerializedWorkingStateData))
                this.WorkingStateData = JsonConvert.DeserializeObject<ExpandoObject>(this.SerializedWorkingStateData, new ExpandoObjectConverter());

            if (!String.IsNullOrEmpty(this.SerializedRequestParams))
                this.RequestParams = JsonConvert.DeserializeObject<ExpandoObject>(this.SerializedRequestParams, new ExpandoObjectConverter());

            if (!String.IsNullOrEmpty(this.SerializedEditableSettings))
                this.EditableSettings = MetaSettings.Deserialize(this.SerializedEditableSettings);
            else
                this.EditableSettings = null;
        }
    }

    /// <summary>
    /// Client-side proxy: each call passes its own member name, taken from the lambda, plus its
    /// argument to DoRemoteFunction, and returns the typed remote result.
    /// </summary>
    sealed public class ProcessDictionary : Remotable, IScreenService
    {
        public ProcessDictionary(string serviceName, IClientTransport transport) : base(serviceName, transport)
        {
        }

        public IScreenResponse GetPage(IScreenRequest request)
        {
            return DoRemoteFunction<IScreenResponse>(GetMemberName(() => GetPage(request)), request);
        }

        public IScreenResponse DoAction(IScreenRequest request)
        {
            return DoRemoteFunction<IScreenResponse>(GetMemberName(() => DoAction(request)), request);
        }

        public byte[] GetBinaryResource(string resourceName)
        {
            return DoRemoteFunction<byte[]>(GetMemberName(() => GetBinaryResource(resourceName)), resourceName);
        }

        public string GetStringResource(string resourceName)
        {
            return DoRemoteFunction<string>(GetMemberName(() => GetStringResource(resourceName)), resourceName);
        }
    }
}
namespace ScreenService
{
    public class ScreenServer : RemotableService, IScreenService
    {
        /// <summary>
        /// Copied into every page's script globals. Dictionary.Add throws on a duplicate key, so a
        /// key that equals one of the names GetPage adds, such as "traits" or "merge", makes every
        /// GetPage call fail.
        /// </summary>
        public Dictionary<string, object> ScriptAddins = new Dictionary<string, object>();
        private PcitureHelper _loader;

        public PcitureHelper ResourceLoader { get { return _loader; } }

        public ScreenServer(IxdaRex.PcitureHelper loader, IServerTransport transport) : base(transport, IxdaRex.BuilderResolver.IncreaseConfig(2034), true)
        {
            _loader = loader;
        }

        public event StoreDesigner OnScriptAboutToLoad;

        public bool DebugEnabled { get; set; }

        /// <summary>
        /// Actions are served exactly like page requests.
        /// </summary>
        public IScreenResponse DoAction(IScreenRequest request)
        {
            return GetPage(request);
        }

        /// <summary>
        /// Builds a fresh helper per request, so trait and metadata state never carries over
        /// between requests.
        /// </summary>
        public IScreenResponse GetPage(IScreenRequest request)
        {
            var Result = new TreeNodeEditor();
            MergeHelper holdhandle = new MergeHelper();
            holdhandle.Result = Result;
            holdhandle.request = request;
            holdhandle.MetaDataSet = false;
            holdhandle.pageName = Path.GetFileNameWithoutExtension(request.Page);
            holdhandle._loader = _loader;
            var args = new Dictionary<string, object>();
            ScriptAddins.ToList().ForEach(x => args.Add(x.Key, x.Value));

            // Nothing has been merged yet, so Traits is still null here and scripts start with
            // traits set to null until they call merge or mergeFromJSON.
            if (holdhandle.Traits != null)
                args.Add("traits", holdhandle.Traits.Root);
            else
                args.Add("traits", null);

            args.Add("merge", new Action<string, string>(holdhandle.MergeTraitsFromFile));
            args.Add("mergeFromJSON", new Action<string, string>(holdhandle.MergeTraitsFromString));
            args.Add("setMeta", new Action<object>(holdhandle.SetMetaData));

            args.Add("currentMeta", request.EditableSettings);
            args.Add("working", request.WorkingStateData);
            args.Add("currentState", request.WorkingStateData);
            args.Add("optionParams", request.RequestParams ?? new ExpandoObject());
            args.Add("Prefix", SymbolSettings.ctu);

            holdhandle.template = new TreeNodeLoader(DebugEnabled);

            // A page with no extension is treated as a directory and gets a configured file name
            // appended; request.Page itself is changed.
            if (String.IsNullOrEmpty(Path.GetExtension(request.Page ?? String.Empty)))
                request.Page = Path.Combine(request.Page ?? String.Empty, IxdaRex.BuilderResolver.IncreaseConfig(84343));
            var parsed = _loader.DeployCommand(request.Page);

            // Subscribers get the page's engine before rendering, so they can add globals or
            // configuration that the script will see.
            if (OnScriptAboutToLoad != null)
                OnScriptAboutToLoad(holdhandle.template.managerMap.JintEngine, _loader, holdhandle.template.Serializer);

            Result.HTML = holdhandle.template.IncreaseConfig(request.Page, parsed, args, _loader);
            Result.WorkingStateData = request.WorkingStateData;

            // An empty or single-character render is replaced by rendering a configured fallback
            // page with the same request.
            if (String.IsNullOrEmpty(Result.HTML) || Result.HTML.Length <= 1)
            {
                request.Page = IxdaRex.BuilderResolver.IncreaseConfig(24310);
                return GetPage(request);
            }

            // If the script never called setMeta, the request's own settings are reused and the
            // trait tree serialized into the response. With no settings either, SetMetaData(null)
            // falls back to the default settings.
            if (!holdhandle.MetaDataSet)
            {
                if (request.EditableSettings != null)
                {
                    Result.EditableSettings = request.EditableSettings;
                    Result.SerializedTraits = Newtonsoft.Json.JsonConvert.SerializeObject(holdhandle.Traits);
                    holdhandle.MetaDataSet = true;
                }
                else holdhandle.SetMetaData(request.EditableSettings);
            }

            return Result;
        }

        public string GetStringResource(string resource)
        {
            return _loader.DeployCommand(resource);
        }
        public byte[] GetBinaryResource(string resource)
        {
            return _loader.RebuildControl(resource);
        }
        protected internal class MergeHelper
        {
            protected internal TreeNodeEditor Result;
            protected internal bool MetaDataSet;
            protected internal PcitureHelper _loader;
            protected internal string pageName;
            protected internal TreeNodeLoader template;
            protected internal IScreenRequest request;
            protected internal TraitTree Traits;

            /// <summary>
            /// Pushes the chosen settings back into the engine as currentMeta, so later script code
            /// sees the replacement rather than the request's value.
            /// </summary>
            public void SetMetaData(object data)
            {
                if (data == null)
                    Result.EditableSettings = IxdaRex.WindowOptions.managerMap;
                else
                    Result.EditableSettings = new MetaSettings(data);

                template.managerMap.SetValue("currentMeta", Result.EditableSettings);
                MetaDataSet = true;
            }


            public void MergeTraitsFromFile(string Filename, string mergePath)
            {
                var fileContents = _loader.DeployCommand(Filename);
                MergeTraitsFromString(fileContents, mergePath);
            }

            /// <summary>
            /// The first call builds the tree from the whole text and ignores mergePath. Later
            /// calls merge into the node at mergePath, or into the default node when mergePath is
            /// empty. Only those later calls strip U+FEFF and U+200B from both ends first.
            /// </summary>
            public void MergeTraitsFromString(string traitStr, string mergePath)
            {
                if (Traits == null)
                {
                    this.Traits = Newtonsoft.Json.JsonConvert.DeserializeObject<TraitTree>(traitStr);
                    this.Traits.Settings = Result.EditableSettings;
                }
                else
                {
                    Trait mergeNode = IxdaRex.ProcessTable.managerMap;
                    if (!String.IsNullOrEmpty(mergePath))
                        mergeNode = Traits.Root[mergePath];

                    traitStr = traitStr.Trim(new[] { '\uFEFF', '\u200B' });
                    var mergeTraits = Newtonsoft.Json.JsonConvert.DeserializeObject<TraitTree>(traitStr);
                    mergeTraits.Settings = Result.EditableSettings;
                    this.Traits.MergeTraits(mergeTraits, mergeNode, false);
                }
                // Refreshes the script's traits global, so code after the merge sees the merged
                // tree.
                var newParams = template.managerMap.SetValue("traits", this.Traits.Root);
            }
        }
    }
}
namespace MetaUI
{
    public class MissingSettingException : Exception
    {
        public MissingSettingException() { }
        public MissingSettingException(string message) : base(message) { }
        public MissingSettingException(string message, Exception inner) : base(message, inner) { }
    }
}

/*
 * Wraps a Jint engine: builds it with CLR access and statement stepping, installs fixed host
 * globals plus user-set ones, and accumulates script text. Appending a new script rebuilds the
 * engine, replays GlobalValues, and passes the combined text to ExitOptions. OnStep records each
 * statement's location, which AppendScriptLocation combines with LineReader to tag exceptions with
 * the script name, line, column and source line. The static UserAgent must be set before any
 * instance is created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Jint;
using Jint.Parser;
using Jint.Runtime.Debugger;

namespace IxdaRex
{
    public sealed partial class ComponentLoader
    {

        /// <summary>
        /// Maps a 1-based line number to source text for error messages; it defaults to
        /// GetScriptLine and can be replaced.
        /// </summary>
        public System.Func<int, string> LineReader;//return a line of javascript

        public ParserOptions Options = new ParserOptions();

        public static string UserAgent = null;

        private bool AllowDebugger;
        public bool DebugEnabled { get { return AllowDebugger; } set { AllowDebugger = value; } }


        IEnumerable<Type> allowedTypes;//add .net namespace to js
        public IEnumerable<Type> AllowedAssemblies
        {
            get { return allowedTypes; }
            set { allowedTypes = value; }
        }

        Action<Options> onConfigure;//custom options
        public Action<Options> OnConfigure
        {
            get { return onConfigure; }
            set { onConfigure = value; }
        }

        string engineName = string.Empty;
        public string EngineName { get { return engineName; } set { engineName = value; } }

        /// <summary>
        /// ResetEngine replays these onto each new engine, so values set through SetGlobal survive
        /// a rebuild.
        /// </summary>
        public Dictionary<string, object> GlobalValues = new Dictionary<string, object>();

        public List<string> LoadedScripts = new List<string>();

        /// <summary>
        /// Starts as the first script, with each appended script joined on with ';'; GetScriptLine
        /// reads lines from it.
        /// </summary>
        private string combinedScript = string.Empty;

        /// <summary>
        /// Creates the script engine.
        /// </summary>
        /// <param name="onConfig">options action,init jint engine.</param>
        /// <param name="allowedAssemblies">Load C# Assembles.</param>
        /// <param name="debugMode">Debug mode flag.</param>
        public ComponentLoader(Action<Options> onConfig = null, IEnumerable<Type> allowedAssemblies = null, bool debugMode = false)
        {
            // ResetEngine copies UserAgent into the engine, so a null value stops construction.
            if (ComponentLoader.UserAgent == null)
                throw new Exception("HttpUA propertity is null , please input your browers user agent string!" );
            AllowDebugger = debugMode;
            AllowedAssemblies = allowedAssemblies;
            OnConfigure = onConfig;

            LineReader = GetScriptLine;
            ResetEngine();
        }




        /// <summary>
        /// Set globale variable
        /// </summary>
        /// <param name="name">Variable name.</param>
        /// <param name="someObject">Variable value.</param>
        /// <returns></returns>
        public ComponentLoader SetGlobal(string name, object someObject)
        {
            if (GlobalValues.ContainsKey(name))
                GlobalValues[name] = someObject;
            else
                GlobalValues.Add(name, someObject);
            Engine set = JintEngine.SetValue(name, someObject);
            return this;
        }

        /// <summary>
        /// Set top level variables
        /// </summary>
        /// 

        public void ResetEngine()
        {
            // ConfigureEngine runs as the options callback and turns on debug mode, which the Step
            // handler needs in order to fire.
            JintEngine = new Engine(ConfigureEngine);

            JintEngine.Step += OnStep;

            // Scripts call create(x) to break into an attached debugger and console(text) to write
            // a line to standard output.
            Engine newObject = JintEngine.SetValue("create", new Action<object>(BreakIntoDebugger));
            Engine console = JintEngine.SetValue("console", new Action<string>(System.Console.WriteLine));
            Engine hp = JintEngine.SetValue("lib", new ScriptEngine.JavascriptHelper());

            JintEngine.SetValue("sessionSecurityContext", UserAgent);

            // These are applied last, so a user global that shares a name with a built-in above
            // replaces it.
            foreach (var kvp in GlobalValues)
                JintEngine.SetValue(kvp.Key, kvp.Value);
        }

        /// <summary>
        /// Into keeps stepping through every statement, so currentLocation follows the latest one;
        /// CurrentLineNum is -1 before the first.
        /// </summary>
        StepMode OnStep(object sender, DebugInformation info)
        {
            this.currentLocation = info.CurrentStatement.Location;
            return StepMode.Into;
        }

        Location currentLocation = null;
        public int CurrentLineNum
        {
            get
            {
                return this.currentLocation?.Start.Line ?? -1;
            }
        }

        public Engine JintEngine
        {
            get
            {
                return jintEngine;
            }

            private set
            {
                jintEngine = value;
            }
        }

        Engine jintEngine;

        /// <summary>
        /// 调试
        /// </summary>
        private void BreakIntoDebugger(object a)
        {
            if (System.Diagnostics.Debugger.IsAttached)
                System.Diagnostics.Debugger.Break();
        }



        /// <summary>
        /// 获取脚本指定行
        /// </summary>
        /// <param name="line">具体的脚本行数</param>
        /// <returns></returns>
        public string GetScriptLine(int line)
        {
            string[] texts = combinedScript.ToString().Replace(Environment.NewLine, "&&&").Split(Environment.NewLine.ToCharArray());

            string[] data;
            var script = texts;
            data = script;
            if (line < data.Length)
                if (line > 0)
                    return data[line - 1];
            return string.Empty;
        }
        bool AppendScriptLocation(Exception ex, string name)
        {
            string message = ex.Message;
            if (ex.InnerException != null)
                message = ex.InnerException.Message;

            message += " > 至 " + name;

            Location loc = JintEngine?.GetLastSyntaxNode()?.Location ?? this.currentLocation;
            if (loc != null)
            {
                message += string.Concat(" 第 ", loc.Start.Line, " 行 , 第 ", loc.Start.Column, " 列 : ", LineReader(loc.Start.Line));
            }
            ex.Data["Script"] = (ex.Data["Script"]?.ToString() ?? string.Empty) + message + Environment.NewLine;
            return true;
        }

        /// <summary>
        /// js脚本入口
        /// </summary>
        /// <param name="script"></param>
        /// <returns></returns>
        public ComponentLoader LoadScript(string script)
        {
            // Only the first script is recorded; later calls change nothing here but still pass
            // their text to ExitOptions.
            if (LoadedScripts.Count == 0)
            {
                LoadedScripts.Add(script);
                combinedScript = script;
            }
            return ExitOptions(script);
        }

        public ComponentLoader AppendScript(string script)
        {
            if (LoadedScripts.Count > 0)
            {
                // An exact duplicate is not added again and does not trigger a rebuild.
                if (LoadedScripts.IndexOf(script) >= 0)
                {
                    return ExitOptions(script);
                }
                this.LoadedScripts.Add(script);
                // The ';' stops one script's last statement from running into the next, e.g. "a=1"
                // then "b=2" gives "a=1;b=2".
                combinedScript = combinedScript + ";" + script;
                this.ResetEngine();
                return  ExitOptions(combinedScript);

            }
            // With nothing loaded yet, the script starts the combined text and the engine is not
            // rebuilt.
            combinedScript = script;
            this.LoadedScripts.Add(script);
            return ExitOptions(script);
        }

        /// <summary>
        /// 脚本运行结果
        /// </summary>
        /// <returns></returns>
        public Jint.Native.JsValue GetCompletionValue()
        {
            return JintEngine.GetCompletionValue();
        }

        private void ConfigureEngine(Options a)
        {
            if (OnConfigure != null)
                OnConfigure(a);
            // CLR access is on even without AllowedAssemblies; when they are set, the assemblies
            // of the listed types are added.
            Options c = a.AllowClr();

            if (AllowedAssemblies != null)
            {
                var assembliesToLoad = AllowedAssemblies.Select(type =>

                { return type.GetTypeInfo().Assembly; });

                Options _ = a.AllowClr(assembliesToLoad.ToArray());
            }

            // This is set regardless of DebugEnabled, so stepping and location tracking happen in
            // every engine built here.
            a.DebugMode(true);
        }
    }
}

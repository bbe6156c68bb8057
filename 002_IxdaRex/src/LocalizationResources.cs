/*
 * Turns a parsed template into a script, runs it and collects the text it emits.
 * TemplateSerializer holds literal chunks (ddl), the generated script (categoryInstance), the
 * output (managerMap) and a list of records. TreeNodeLoader parses source into the current
 * serializer through ReferenceService, publishes callbacks and data to the script engine, executes
 * the script and returns the output; nested runs swap in a fresh serializer and append its output
 * to the outer one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace IxdaRex
{
	public sealed class BitmapSet : EventArgs
	{
		public string	managerMap;
	}
	
	public sealed class TemplateSerializer
	{	
		StringBuilder					managerMap			= new StringBuilder ();
		StringBuilder					categoryInstance		= new StringBuilder ();
		List <string>					ddl	= new List <string> ();
		int								ddm		= 0;
		
		public List <DeploymentAttribute>	ddp	= new List <DeploymentAttribute> ();
		public bool					ddq				= true;
		
		public event EventHandler <DeviceOptions>		ddn;
		public event EventHandler <BitmapSet>		ddo;
		
		/// <summary>
		/// Orders by managerMap, then categoryInstance, then childTimer when both are non-negative:
		/// (1,2,seq 5) sorts after (1,2,seq 3). List.Sort is not stable, so the sequence numbers
		/// keep insertion order among equal keys; a -1 on either side makes the two compare equal.
		/// </summary>
		public sealed class PcitureEventArgs : IComparer <DeploymentAttribute>
		{
			public int Compare (DeploymentAttribute x, DeploymentAttribute y)
			{
				if (x.managerMap == y.managerMap) {
					if (x.categoryInstance == y.categoryInstance && y.childTimer >= 0 && x.childTimer >= 0)
						return x.childTimer.CompareTo(y.childTimer);
					return x.categoryInstance.CompareTo (y.categoryInstance);
				} 

				return x.managerMap.CompareTo (y.managerMap);
			}
		}

		/// <summary>
		/// Appends the chunk stored at index a by RebuildControl(string) and notifies ddo.
		/// </summary>
		public void IncreaseConfig (int a)
		{	
			managerMap.Append (ddl [a]);
			if (ddo != null) ddo (this, new BitmapSet () {managerMap = ddl [a]});
		}
		
		public void IncreaseConfig (string a)
		{
			managerMap.Append (a);
			if (ddo != null)
				ddo (this, new BitmapSet () { managerMap = a });
		}
		
		/// <summary>
		/// Newlines plus one for an unterminated last line: "a\nb" gives 2, "a\n" gives 1, empty
		/// gives 0.
		/// </summary>
		public int IncreaseConfig ()
		{
			return categoryInstance.ToString ().Count (c => c == '\n') + ((categoryInstance.Length > 0 && categoryInstance [categoryInstance.Length - 1] != '\n') ? 1 : 0);
		}
		
		/// <summary>
		/// Returns 1-based line count of the script for the engine's LineProvider; 0, negative or
		/// past-the-end numbers give the empty string.
		/// </summary>
		public string ear(int count)
		{
			var source = categoryInstance.ToString().Replace(BuilderResolver.IncreaseConfig(83627), BuilderResolver.IncreaseConfig(83632));
			var lines = source.Split(Environment.NewLine.ToCharArray());
			var stampLines = lines;
			if (count >= 0 && count < stampLines.Length && count > 0)
				return stampLines[count - 1];
			return string.Empty;
		}

		public string eas ()
		{
			return managerMap.ToString ();
		}
		
		public string RebuildControl ()
		{
			return categoryInstance.ToString ();
		}

			/// <summary>
			/// childTimer takes the running counter ddm, so the first record gets 0, the next 1,
			/// and so on.
			/// </summary>
			public void IncreaseConfig (int op, int c, string prelude, int patch, int offset, PackageSerializer arguments)
	{
		ddp.Add (new DeploymentAttribute () {
			managerMap = op,
			categoryInstance = c,
			timerPosition = patch,
			captionHandle = offset,
			dda = arguments,
			ddb = prelude,
			childTimer = ddm++
		});
	}

		/// <summary>
		/// Null or whitespace-only chunks are dropped; otherwise the text is kept in ddl and only
		/// its index goes into the appended script line, so the text itself is never written into
		/// the script.
		/// </summary>
		public void RebuildControl (string value)
	{
		if (string.IsNullOrWhiteSpace (value))
			return;
		ddl.Add (value);
		int key = ddl.Count - 1;
		categoryInstance.AppendLine (Directory.IncreaseConfig (BuilderResolver.IncreaseConfig (114503), key, BuilderResolver.IncreaseConfig (99369)));
	}

		/// <summary>
		/// A value starting with '=' is an expression: the rest is trimmed and wrapped between two
		/// fixed strings before being added as a script line.
		/// </summary>
		public void CopyResource (string value)
	{
		if (string.IsNullOrEmpty (value))
			return;
		if (value [0] == '=') {
			value = value.Substring (1).Trim ();
			value = TextFileFactory.IncreaseConfig (BuilderResolver.IncreaseConfig (114526), value, BuilderResolver.IncreaseConfig (114539));
		}
		categoryInstance.Append (value).Append (Environment.NewLine);
	}
	}
	
	public sealed class TreeNodeLoader
	{
		public ProjectInfo									managerMap;
		TemplateSerializer										dds;
		public Jint.Options									ddt;
		Dictionary <string, object>							ddu;
		PcitureHelper										ddv;
		Jint.Runtime.Debugger.DebugInformation				ddw;
		
		/// <summary>
		/// The options callback keeps the options in ddt, registers PackageConverter and applies
		/// the debug flag; Environment, Path and File are passed to the host as types.
		/// </summary>
		public TreeNodeLoader (bool debug = false)
		{
			dds = new TemplateSerializer ();
			
			managerMap = new ProjectInfo (obj => {
				ddt = obj;
				obj.AddObjectConverter (new PackageConverter (this));
				obj.DebugMode (debug);
				obj.AllowDebuggerStatement (debug);
			}, new Type [] { typeof (Environment), typeof (Path), typeof (File)}, debug);
		}
		
		public TemplateSerializer Serializer => dds;
		
		public void IncreaseConfig (int index) => dds.IncreaseConfig (index);
		public void IncreaseConfig (string value) => dds.IncreaseConfig (value);

		/// <summary>
		/// dds is swapped because the two one-line IncreaseConfig callbacks always write to the
		/// current dds and chunk indexes belong to the nested serializer; finally restores it even
		/// when parsing or running throws. ddv must already be set by the main IncreaseConfig.
		/// </summary>
		public void RebuildControl (string fileName)
		{
			var p = dds;
			try {
				dds = new TemplateSerializer ();
				string arguments = ddv.DeployCommand (fileName);
				ReferenceService.IncreaseConfig (fileName, arguments, dds, ddv);

				var state = IncreaseConfig (dds);
				p.IncreaseConfig (state);
			} finally {
				dds = p;
			}


		}
		
		/// <summary>
		/// Same swap as RebuildControl, but the source comes from ReferenceService parsing
		/// assemblyName, and ddv.CopyResource is raised with the records and script before the run.
		/// </summary>
		public void CopyResource (string assemblyName)
		{

			var p = dds;
			try {
				dds = new TemplateSerializer ();
				var parser = new ReferenceService (ddv, string.Empty);
				parser.IncreaseConfig (assemblyName, dds);
				ddv.CopyResource (string.Empty, dds.ddp, dds.RebuildControl ());
				var state = IncreaseConfig (dds);
				p.IncreaseConfig (state);
			} finally {
				dds = p;
			}
	
		}
		
		/// <summary>
		/// LineProvider points at parse.ear so line lookups use this script; the result is the
		/// emitted output, not the engine's value.
		/// </summary>
		string IncreaseConfig (TemplateSerializer parse)
		{
			var source = parse.RebuildControl ();
			managerMap.EngineName = BuilderResolver.IncreaseConfig (114544);
			managerMap.LineProvider = parse.ear;
			var engine = managerMap.Execute (source);
			var code = parse.eas ();

			return code;
		}

		Jint.Runtime.Debugger.StepMode IncreaseConfig (object a, Jint.Runtime.Debugger.DebugInformation b)
		{
			return Jint.Runtime.Debugger.StepMode.None;
		}

		/// <summary>
		/// Keeps b in ddw and steps into the next statement; the other handler never steps.
		/// </summary>
		Jint.Runtime.Debugger.StepMode RebuildControl (object a, Jint.Runtime.Debugger.DebugInformation b)
		{
			ddw			= b;
			return Jint.Runtime.Debugger.StepMode.Into;
		}
		
		object [] IncreaseConfig (object o) => IncreaseConfig (AssemblyConverter.IncreaseConfig (o));
		object [] IncreaseConfig (IEnumerable <object> o) => new List <object> (o).ToArray ();

		/// <summary>
		/// Data entries are published after the built-in globals. After the run, the global set to
		/// the empty string at p5 is read back into data under another key, so a script can hand a
		/// value back by assigning it.
		/// </summary>
		public string IncreaseConfig (string fileName, string source, Dictionary <string, object> data, PcitureHelper helper)
		{
			ddv = helper;
			ddu = data;
			ReferenceService.IncreaseConfig (fileName, source, dds, helper);
			Serializer.ddp.Sort (new TemplateSerializer.PcitureEventArgs ());
			
			var p0 = managerMap.SetValue (BuilderResolver.IncreaseConfig (114575), DateTime.UtcNow);
			var p1 = managerMap.SetValue (BuilderResolver.IncreaseConfig (114588), new Action <string> (RebuildControl));
			var p2 = managerMap.SetValue (BuilderResolver.IncreaseConfig (114609), new Action <string> (CopyResource));
			var p3 = managerMap.SetValue (BuilderResolver.IncreaseConfig (114638), new Action <string> (IncreaseConfig));
			var p4 = managerMap.SetValue (BuilderResolver.IncreaseConfig (114649), new Action <int> (IncreaseConfig));
			var p5 = managerMap.SetValue (BuilderResolver.IncreaseConfig (114670), string.Empty);
			var p6 = managerMap.SetValue (BuilderResolver.IncreaseConfig (114687), new Func <object, object []> (IncreaseConfig));
			var p7 = managerMap.SetValue (BuilderResolver.IncreaseConfig (82849), new Action <object> (Console.WriteLine)); // A debugging function

			if (data != null) {
				foreach (var d in data) {
					var dataItem = managerMap.SetValue (d.Key, d.Value);
				}
			}
			
			var code = IncreaseConfig (dds);
			ddu [BuilderResolver.IncreaseConfig (114702)] = managerMap.JintEngine.GetValue (BuilderResolver.IncreaseConfig (114670));

			return dds.eas ();
		}
		
		public sealed class PackageConverter : Jint.Runtime.Interop.IObjectConverter
		{
			TreeNodeLoader managerMap;

			public PackageConverter (TreeNodeLoader parent)
			{
				managerMap		= parent;
			}
			
			/// <summary>
			/// DeploymentAttribute values become ObjectWrappers on the loader's engine so scripts
			/// see their fields; other values return false with Undefined.
			/// </summary>
			public bool TryConvert (object value, out Jint.Native.JsValue result)
			{
				if (value as DeploymentAttribute != null) {
					result = new Jint.Runtime.Interop.ObjectWrapper (managerMap.managerMap.JintEngine, value);
					return true;
				}

				result = Jint.Native.JsValue.Undefined;
				return false;
			}
		}
	}
}

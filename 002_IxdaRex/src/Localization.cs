/*
 * Packages a directory into an archive after writing a manifest of per-file signatures, and loads
 * resources through a cached, overridable lookup. SolutionStack writes the manifest
 * (RebuildControl) and then zips the directory, either to a file through a temporary archive or
 * into a byte array; captionHandle is the key passed to RsaSignature.Sign. PcitureHelper turns a
 * path into a lower-case key, caches one AssemblyAttribute per key, lets ddk subscribers answer
 * first, and decodes results as UTF-8 text. That text is either run by a new TreeNodeLoader or
 * scanned for two integer settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml.XPath;


namespace IxdaRex {
	public sealed class SolutionStack
	{
		public static string managerMap;

		public static string categoryInstance;

		public static string captionHandle;

		public SolutionStack()
		{
		}

		public static string timerPosition = BuilderResolver.IncreaseConfig(113838);

			/// <summary>
			/// The manifest is written into inputDirectory before zipping, so the archive contains
			/// it, and it stays in the folder afterwards; the zip is built in the system temp
			/// folder under a Guid-based name, and SelectionInfo.IncreaseConfig produces outputFile
			/// from it.
			/// </summary>
			public static void IncreaseConfig (string inputDirectory, string outputFile)
	{
		RebuildControl (inputDirectory);
		File.Delete (outputFile);

		string tempFile = Path.Combine (Path.GetTempPath (), ConfigSet.IncreaseConfig (Guid.NewGuid ().ToString (), BuilderResolver.IncreaseConfig (113557)));
		// false keeps the root folder name out of entry paths; the ConditionTable instance is the
		// encoding used for entry names.
		System.IO.Compression.ZipFile.CreateFromDirectory (inputDirectory, tempFile, System.IO.Compression.CompressionLevel.Optimal, false, new ConditionTable ());

		SelectionInfo.IncreaseConfig (tempFile, outputFile, BuilderResolver.IncreaseConfig (113566));
		File.Delete (tempFile);
	}

		/// <summary>
		/// Each file whose extension equals one of four configured strings is decoded with
		/// File.ReadAllText and written back with Encoding.UTF8. A warning is printed when the
		/// decoded text does not re-encode to the original bytes, e.g. when the file had a byte
		/// order mark (ReadAllText drops it) or another encoding.
		/// </summary>
		static void IncreaseConfig (string directoryPath)
	{
		var lines = System.IO.Directory.EnumerateFiles(directoryPath, BuilderResolver.IncreaseConfig(215), SearchOption.AllDirectories);
		foreach(var l in lines)
		{		
			// Only files with a recognized extension are rewritten.
			var ext = Path.GetExtension(l);
			if(ext != null)
				{
					// string.Equals here is ordinal and case-sensitive, so an extension differing
					// only in case is skipped.
					if(!ext.Equals (BuilderResolver.IncreaseConfig (113540))) {
						if(!ext.Equals(BuilderResolver.IncreaseConfig(113752))) {
							if(!ext.Equals(BuilderResolver.IncreaseConfig(113434)) && !ext.Equals(BuilderResolver.IncreaseConfig(113761)))
								continue;
						}
					}
				
				string source = File.ReadAllText(l);
				byte[] sourceBytes
					= File.ReadAllBytes(l);
				
				byte[] stampBytes = Encoding.UTF8.GetBytes (source);
				if (!sourceBytes.SequenceEqual (stampBytes))
				{
					// We changed the file so print out a warning.
					Console.WriteLine(ConfigSet.IncreaseConfig(BuilderResolver.IncreaseConfig(113774), l));
				}
				File.WriteAllText(l, source, Encoding.UTF8);
			}
		}
	}

		
	/// <summary>
	/// Adds a folder's files before recursing into its subfolders. removePath is the count of
	/// leading characters cut from each full path, so it must not exceed the root's length: root
	/// C:\data\ (8) and file C:\data\sub\a.txt give sub\a.txt, which CleanName turns into
	/// sub/a.txt.
	/// </summary>
	private static void IncreaseConfig(string directoryPath, ICSharpCode.SharpZipLib.Zip.ZipOutputStream zipStream, int removePath)
	{
		var childFiles = System.IO.Directory.GetFiles(directoryPath);
		foreach (var cf in childFiles) {
			var fi = new System.IO.FileInfo (cf);

			string zippedPath = cf.Substring (removePath);
			zippedPath = ICSharpCode.SharpZipLib.Zip.ZipEntry.CleanName (zippedPath);

			var entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry (zippedPath);
			entry.DateTime = fi.LastWriteTime;
			entry.Size = fi.Length;
			zipStream.PutNextEntry (entry);

			var copyBuffer = new byte[4096];
			using (var s = System.IO.File.OpenRead (cf)) {
				ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(s, zipStream, copyBuffer);
			}
			zipStream.CloseEntry ();
		}

		var directories = System.IO.Directory.GetDirectories (directoryPath);
		foreach (var d in directories)
				IncreaseConfig (d, zipStream, removePath);
	}

		/// <summary>
		/// Zips outputDirectory into memory. The manifest is rebuilt only when a signing key is
		/// set, and any manifest file is deleted from the folder after the archive is built.
		/// </summary>
		public static byte[] IncreaseConfig (string outputDirectory, bool prependSha1 = true)
	{
		if (captionHandle != null)
			RebuildControl (outputDirectory);

		var outStream = new System.IO.MemoryStream();
		// Global SharpZipLib setting: entry names are encoded as UTF-8 for this and every later
		// archive in the process.
		ICSharpCode.SharpZipLib.Zip.ZipConstants.DefaultCodePage = Encoding.UTF8.CodePage;
		var zip = new ICSharpCode.SharpZipLib.Zip.FastZip();
		zip.CreateZip (outStream, outputDirectory, true, null, MethodEditor.managerMap);
		var fileWithLongPath = Path.Combine (outputDirectory , BuilderResolver.IncreaseConfig (113811));
		File.Delete (fileWithLongPath);

		var data = outStream.ToArray ();
		// With prependSha1 false the raw archive bytes are returned unchanged.
		return prependSha1 ? SelectionInfo.IncreaseConfig (data, BuilderResolver.IncreaseConfig(113566)) : data;
	}
		
		/// <summary>
		/// Writes one manifest line per file under path, recursively, from the file's path relative
		/// to path, a fixed separator string and its signature made with captionHandle.
		/// </summary>
		static void RebuildControl (string path)
	{		
		Uri pathUri = new Uri (SelectionInvoker.IncreaseConfig(path, Path.DirectorySeparatorChar), UriKind.Absolute);
  
		// The old manifest is deleted before enumerating, so it is neither listed nor signed in
		// the new one.
		var fileWithLongPath = Path.Combine (path, BuilderResolver.IncreaseConfig (113811));
		File.Delete (fileWithLongPath);
		var files = System.IO.Directory.EnumerateFiles(path, BuilderResolver.IncreaseConfig(215), SearchOption.AllDirectories);

		var paths = new List<String>();  
		foreach(var file in files)
		{			
			var fileNormalizePath = new Uri (file, UriKind.Absolute);

			// MakeRelativeUri yields forward-slash names such as sub/a.txt; a base URI without a
			// trailing separator would make names relative to its parent folder instead.
			var relativePath = pathUri.MakeRelativeUri(fileNormalizePath).ToString();
			byte[] fileBuffer = File.ReadAllBytes(file);
			var hash = RsaSignature.Sign(fileBuffer, captionHandle);
			paths.Add(TextFileFactory.IncreaseConfig(relativePath, BuilderResolver.IncreaseConfig(75954), hash));
		}  
		File.WriteAllLines(fileWithLongPath, paths.ToArray());		
	}
	}

	/// <summary>
	/// Record added by TemplateSerializer.IncreaseConfig(op, c, prelude, patch, offset, arguments):
	/// managerMap=op, categoryInstance=c, timerPosition=patch, captionHandle=offset, dda=arguments,
	/// ddb=prelude.
	/// </summary>
	public sealed class DeploymentAttribute {
		public int							managerMap;
		public int							categoryInstance;
		public int							timerPosition;
		public int							captionHandle;
		public PackageSerializer			dda;
		public string						ddb;
		public int							childTimer;		// For sorting; -1 means "not applicable, don't sort me"
	}

	public sealed class BitmapResolver : EventArgs
	{
		public string				managerMap;
		public List<DeploymentAttribute>	ddc;
		public string				categoryInstance;
	}

	public sealed class DeviceOptions: EventArgs {
		public string		managerMap;
		public byte[]		ddd;
	}

	/// <summary>
	/// Request sent to ddk subscribers: managerMap holds the path; a subscriber sets ddf to true
	/// and puts the content in dde to answer instead of the normal lookup.
	/// </summary>
	public sealed class TemplateInfo : EventArgs
	{
		public string	managerMap;
		public byte []	dde;
		public bool		ddf;
	}
	
	/// <summary>
	/// Subclasses load data for a key through IncreaseConfig(key); this class caches the results
	/// per key in ddh, which PublishReference() clears.
	/// </summary>
	public abstract class PcitureHelper
	{
		public static string				ddg;
		public static string				categoryInstance;

		protected Dictionary <string, AssemblyAttribute>	ddh		= new Dictionary<string, AssemblyAttribute> ();

		public event EventHandler <BitmapResolver>                  ddi;
		public event EventHandler <DeviceOptions>                   ddj;
		public event EventHandler <TemplateInfo>                    ddk;

		public abstract byte[] IncreaseConfig (string p0);

		public virtual void CopyResource (string taskName, List<DeploymentAttribute> c, string d)
		{
			var handler = ddi;

			if (handler != null)
				handler (this, new BitmapResolver () { managerMap = taskName, ddc = c, categoryInstance = d });
		}

		protected virtual void EnableFunction (DeviceOptions args)
		{
			var handler = ddj;

			if (handler != null)
				handler (this, args);
		}

    protected virtual void CheckPlugin (TemplateInfo e)
		{
			var handler = ddk;

			if (handler != null)
				handler (this, e);
		}

    public void PublishReference ()

{
			ddh.Clear ();
		}

		/// <summary>
		/// Paths starting with a configured prefix (checked after upper-casing the path, so only a
		/// prefix without lower-case letters can match) give the segment before the next '/', e.g.
		/// prefix + Core/x.txt gives core; an existing file gives its name without extension;
		/// anything else gives the empty string.
		/// </summary>
		public string PublishReference (string ppath)
		{
			string key = string.Empty;
			var transformedValue = ppath.ToUpper ();
			if (transformedValue.StartsWith (BuilderResolver.IncreaseConfig (114382))) {
				ppath = ppath.Substring (BuilderResolver.IncreaseConfig (114382).Length);
				int slash = ppath.IndexOf ('/');
				key = slash > 0 ? ppath.Substring (0, slash) : ppath;
			} else if (File.Exists (ppath)) {
				key = Path.GetFileNameWithoutExtension (ppath);
			}
			return key.ToLower ();
		}

			/// <summary>
			/// Loads through IncreaseConfig(key) only on a cache miss; different paths that map to
			/// the same key share one entry.
			/// </summary>
			public AssemblyAttribute eao(string apath)
	{
		var key = PublishReference(apath);
		AssemblyAttribute assembly;
		if (!ddh.TryGetValue(key, out assembly)) {
			var result = IncreaseConfig(key);
			if (result == null)
				return ddh[key];
			assembly = new AssemblyAttribute(key, result, true);
			ddh.Add(key, assembly);
		}
		return assembly;
	}

		/// <summary>
		/// Null and zero-length data both count as missing and raise ControlConverter with a
		/// formatted message.
		/// </summary>
		public byte[] eap (string resourceValue)
            {
            byte[] data = eao (resourceValue).IncreaseConfig (resourceValue);
            if (data == null || data.Length == 0) {
            	string format = BuilderResolver.IncreaseConfig (114401);

            	string message = ConfigSet.IncreaseConfig (format, resourceValue);
            	throw new ControlConverter (message);
            }
            return data;
            
		}

			/// <summary>
			/// A subscriber's dde is returned as is, even null, whereas eap rejects null or empty
			/// data.
			/// </summary>
			public virtual byte[] RebuildControl(string apath)
	{
		var handler = ddk;
		if (handler != null)
		{
			TemplateInfo e = new TemplateInfo();

			e.managerMap = apath;
			e.ddf = false;
			ddk(this, e);

			if (e.ddf)
			{
				return e.dde;
			}
		}
		return eap (apath);
	}

    /// <summary>
    /// Encoding.UTF8.GetString keeps a leading BOM as U+FEFF, so the Trim below is what removes it,
    /// from both ends together with U+200B.
    /// </summary>
    public string DeployCommand(string path)
    {
		byte[] data = RebuildControl(path);
		string d = System.Text.Encoding.UTF8.GetString(data);
		// Remove BOM : https://en.wikipedia.org/wiki/Byte_order_mark
		return d.Trim('\uFEFF', '\u200B');
	}

	/// <summary>
	/// Each call runs the template in a new TreeNodeLoader with this helper serving nested loads; b
	/// receives a value read back from the engine after the run.
	/// </summary>
	public string PublishReference(string resourceValue, Dictionary<string, object> b)
	{
		string c = DeployCommand(resourceValue);

		var e = new TreeNodeLoader ();
				return e.IncreaseConfig (resourceValue, c, b, this);
	}

		/// <summary>
		/// Both outputs start at 0; a later matching line overwrites an earlier one.
		/// </summary>
		public void PublishReference(string resourceValue, out int orientation, out int pic)
		{
			var filterType = this;
			string const10 = BuilderResolver.IncreaseConfig(7548);
			string resvaluePath = TextFileFactory.IncreaseConfig(const10, resourceValue, BuilderResolver.IncreaseConfig(114452));

			var resvalueData = filterType.DeployCommand(resvaluePath);
			string resvaluedataParts = resvalueData;
			char[] separator = DockingPaneInfo.IncreaseConfig(1);
			separator[0] = '\n';
			string[] parts = resvaluedataParts.Split(separator);

			orientation = pic = 0;
			// Lines are not trimmed: a leading space stops a prefix match, while a trailing '\r'
			// from CRLF text is accepted by int.TryParse as trailing white space.
			foreach (string part in parts) {
				string trimmedPart = part;

				string const38 = BuilderResolver.IncreaseConfig(114479);
				if (trimmedPart.StartsWith(const38)) {
					int x = ConsoleMode (part);
					orientation = x;
				} else {
					string const39 = BuilderResolver.IncreaseConfig(114490);
					if (trimmedPart.StartsWith(const39)) {
						int x = ConsoleMode (part);
						pic = x;
					}
				}
			}
		}

		/// <summary>
		/// x=90 gives 90; no '=', non-numeric text or a value beyond int range gives 0, since
		/// TryParse sets x to 0 on failure.
		/// </summary>
		int ConsoleMode (string resourcePathEntry)
		{
			int x = 0;
			int delim = resourcePathEntry.IndexOf ('=');
			if (delim >= 0)
			{
				// Skips the '='.
				string s = resourcePathEntry.Substring (delim + 1);
				int.TryParse (s, out x);
			}
			return x;
		}
	}
}

/*
 * Pairs a TraceFileController with an Added flag.
 */
using ObjCRuntime;
using AppKit;
using Foundation;


namespace IxdaRex
{
	public sealed class XmlFileProvider
	{
		public TraceFileController Controller { get; set; }
		
		public bool Added { get; set; }
	}
}

/*
 * Disposable contract that turns a string into an array of IPAddress values.
 */
using System;
using System.Net;

namespace IxdaRex {
	public interface TextFileEditor : IDisposable {
		IPAddress[] ReplaceRegistry( string p0 );
    }
}

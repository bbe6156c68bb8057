// Stand-in for Apple's Foundation framework (host; draws nothing): value objects — strings,
// numbers, data, URLs, ranges, index sets, arrays, dictionaries, errors and sort descriptors.
// Strings, numbers and URLs are equal by content, as they are on the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Foundation
{
	public enum NSStringEncoding : ulong
	{
		UTF8 = 4,
	}

	public class NSString : NSObject
	{
		readonly string value;

		public NSString (string str) { value = str ?? throw new ArgumentNullException (nameof (str)); }

		public static explicit operator string (NSString str) => str?.value;

		public static explicit operator NSString (string str) => str == null ? null : new NSString (str);

		// Null when the bytes are not valid in the encoding, as on the host.
		public static NSString FromData (NSData data, NSStringEncoding encoding)
		{
			try {
				return new NSString (new UTF8Encoding (false, true).GetString (data.ToArray ()));
			} catch (ArgumentException) {
				return null;
			}
		}

		// Escapes what may not stand in a URL, leaving its reserved characters.
		public NSString CreateStringByAddingPercentEscapes (NSStringEncoding enc) => new NSString (Uri.EscapeUriString (value));

		public override bool Equals (object obj) => obj is NSString other && other.value == value;

		public override int GetHashCode () => value.GetHashCode ();

		public override string ToString () => value;
	}

	public class NSNumber : NSObject
	{
		readonly double value;

		public NSNumber (int value) { this.value = value; }

		public NSNumber (nfloat value) { this.value = value; }

		public static NSNumber FromInt32 (int value) => new NSNumber (value);

		public bool BoolValue => value != 0;

		public override bool Equals (object obj) => obj is NSNumber other && other.value == value;

		public override int GetHashCode () => value.GetHashCode ();

		public override string ToString () => value.ToString (CultureInfo.InvariantCulture);
	}

	public class NSData : NSObject
	{
		readonly byte [] bytes;

		NSData (byte [] bytes) { this.bytes = bytes; }

		public static NSData FromArray (byte [] buffer) => new NSData ((byte []) buffer.Clone ());

		public static NSData FromStream (Stream stream)
		{
			using (var copy = new MemoryStream ()) {
				stream.CopyTo (copy);
				return new NSData (copy.ToArray ());
			}
		}

		// Reads a file URL or fetches a web URL; null when that fails, as on the host.
		public static NSData FromUrl (NSUrl url)
		{
			try {
				if (url.IsFileUrl)
					return new NSData (File.ReadAllBytes (url.Path));
				using (var client = new WebClient ())
					return new NSData (client.DownloadData (url.AbsoluteString));
			} catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is WebException) {
				return null;
			}
		}

		public nuint Length => (nuint) (ulong) bytes.LongLength;

		public byte [] ToArray () => (byte []) bytes.Clone ();

		public string ToString (NSStringEncoding encoding) => Encoding.UTF8.GetString (bytes);

		public bool Save (string file, bool auxiliaryFile)
		{
			try {
				if (auxiliaryFile) {
					var temp = file + ".tmp";
					File.WriteAllBytes (temp, bytes);
					if (File.Exists (file))
						File.Delete (file);
					File.Move (temp, file);
				} else {
					File.WriteAllBytes (file, bytes);
				}
				return true;
			} catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) {
				return false;
			}
		}
	}

	public class NSUrl : NSObject
	{
		readonly Uri uri;

		public NSUrl (string urlString)
		{
			if (!Uri.TryCreate (urlString, UriKind.Absolute, out uri))
				throw new Exception ("Could not initialize an instance of the type 'Foundation.NSUrl': the native 'initWithString:' method returned nil.");
		}

		public NSUrl (string urlString, NSUrl relativeToUrl)
		{
			if (!Uri.TryCreate (relativeToUrl.uri, urlString, out uri))
				throw new Exception ("Could not initialize an instance of the type 'Foundation.NSUrl': the native 'initWithString:relativeToURL:' method returned nil.");
		}

		NSUrl (Uri uri) { this.uri = uri; }

		public static NSUrl FromFilename (string url) => new NSUrl (new Uri (System.IO.Path.GetFullPath (url)));

		public bool IsFileUrl => uri.IsFile;

		public string Scheme => uri.Scheme;

		public string Host => uri.Host;

		public string AbsoluteString => uri.AbsoluteUri;

		public string Path => uri.IsFile ? uri.LocalPath : Uri.UnescapeDataString (uri.AbsolutePath);

		public static bool operator == (NSUrl x, NSUrl y) => ReferenceEquals (x, y) || (x is object && x.Equals (y));

		public static bool operator != (NSUrl x, NSUrl y) => !(x == y);

		public override bool Equals (object obj) => obj is NSUrl other && other.uri.AbsoluteUri == uri.AbsoluteUri;

		public override int GetHashCode () => uri.AbsoluteUri.GetHashCode ();

		public override string ToString () => uri.AbsoluteUri;
	}

	public class NSUrlRequest : NSObject
	{
		public NSUrlRequest (NSUrl url) { Url = url; }

		public NSUrl Url { get; }
	}

	public struct NSRange
	{
		public nint Location;
		public nint Length;

		public NSRange (nint start, nint len)
		{
			Location = start;
			Length = len;
		}
	}

	public class NSIndexSet : NSObject, IEnumerable<nuint>
	{
		readonly SortedSet<nuint> indexes = new SortedSet<nuint> ();

		public NSIndexSet () { }

		public NSIndexSet (nint value) { indexes.Add ((nuint) (long) value); }

		public static NSIndexSet FromArray (int [] items)
		{
			var set = new NSIndexSet ();
			foreach (var item in items)
				set.indexes.Add ((nuint) (long) item);
			return set;
		}

		public nuint [] ToArray () => indexes.ToArray ();

		public IEnumerator<nuint> GetEnumerator () => indexes.GetEnumerator ();

		IEnumerator IEnumerable.GetEnumerator () => GetEnumerator ();
	}

	public class NSArray : NSObject
	{
		readonly NSObject [] items;

		internal NSArray (NSObject [] items) { this.items = items; }

		public T GetItem<T> (nuint index) where T : NSObject => (T) items [(long) (ulong) index];
	}

	public class NSDictionary : NSObject, IEnumerable<KeyValuePair<NSObject, NSObject>>
	{
		internal readonly Dictionary<NSObject, NSObject> Items = new Dictionary<NSObject, NSObject> ();

		public NSDictionary () { }

		public virtual NSObject this [NSObject key] {
			get => Items.TryGetValue (key, out var value) ? value : null;
			set => throw new NotSupportedException ("NSDictionary is immutable");
		}

		public bool TryGetValue (NSObject key, out NSObject value) => Items.TryGetValue (key, out value);

		public IEnumerator<KeyValuePair<NSObject, NSObject>> GetEnumerator () => Items.GetEnumerator ();

		IEnumerator IEnumerable.GetEnumerator () => GetEnumerator ();
	}

	public class NSMutableDictionary : NSDictionary
	{
		public NSMutableDictionary () { }

		public override NSObject this [NSObject key] {
			get => base [key];
			set => Items [key] = value;
		}

		public void Add (NSObject key, NSObject value) => Items.Add (key, value);

		public void SetValueForKey (NSObject value, NSString key) => Items [key] = value;
	}

	public class NSError : NSObject
	{
		public NSError (NSString domain, nint code, NSDictionary userInfo)
		{
			Domain = domain.ToString ();
			Code = code;
			UserInfo = userInfo;
		}

		internal NSError (Exception ex) : this (new NSString ("NSCocoaErrorDomain"), ex.HResult, null)
		{
			LocalizedDescription = ex.Message;
		}

		public string Domain { get; }

		public nint Code { get; }

		public NSDictionary UserInfo { get; }

		public string LocalizedDescription { get; }

		public override string ToString () => LocalizedDescription ?? Domain;
	}

	public class NSSortDescriptor : NSObject
	{
		public NSSortDescriptor (string key, bool ascending)
		{
			Key = key;
			Ascending = ascending;
		}

		public string Key { get; }

		public bool Ascending { get; }
	}
}

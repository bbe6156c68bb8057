// Stand-in for Apple's Foundation framework (host; draws nothing): attributed strings. Each
// character carries an attribute dictionary (neighbours with equal attributes share one), so the
// attributes of a run can be read back with their effective range.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AppKit;
using CoreGraphics;

namespace Foundation
{
	public class NSAttributedString : NSObject
	{
		internal readonly StringBuilder Text = new StringBuilder ();
		// One entry per character.
		internal readonly List<Dictionary<NSObject, NSObject>> Attributes = new List<Dictionary<NSObject, NSObject>> ();

		public NSAttributedString () { }

		public NSAttributedString (string str) : this (str, (NSDictionary) null) { }

		public NSAttributedString (string str, NSDictionary attributes)
		{
			var shared = attributes == null ? new Dictionary<NSObject, NSObject> () : new Dictionary<NSObject, NSObject> (attributes.Items);
			Text.Append (str);
			Attributes.AddRange (Enumerable.Repeat (shared, str.Length));
		}

		public NSAttributedString (string str, NSStringAttributes attributes) : this (str, attributes?.Dictionary) { }

		public NSAttributedString (string str, CoreText.CTStringAttributes attributes) : this (str, attributes?.Dictionary) { }

		public NSAttributedString (NSAttributedString other)
		{
			Text.Append (other.Text);
			Attributes.AddRange (other.Attributes);
		}

		public string Value => Text.ToString ();

		public nint Length => Text.Length;

		// The attributes at index, and the range around it that has the same ones.
		public NSDictionary GetAttributes (nint location, out NSRange effectiveRange)
		{
			var i = (int) location;
			var attributes = Attributes [i];
			int start = i, end = i + 1;
			while (start > 0 && Attributes [start - 1] == attributes)
				start--;
			while (end < Attributes.Count && Attributes [end] == attributes)
				end++;
			effectiveRange = new NSRange (start, end - start);
			var result = new NSDictionary ();
			foreach (var pair in attributes)
				result.Items.Add (pair.Key, pair.Value);
			return result;
		}

		public NSObject GetAttribute (NSString attribute, nint location, out NSRange effectiveRange)
		{
			var i = (int) location;
			Attributes [i].TryGetValue (attribute, out var value);
			int start = i, end = i + 1;
			while (start > 0 && Same (Attributes [start - 1], attribute, value))
				start--;
			while (end < Attributes.Count && Same (Attributes [end], attribute, value))
				end++;
			effectiveRange = new NSRange (start, end - start);
			return value;
		}

		static bool Same (Dictionary<NSObject, NSObject> attributes, NSString attribute, NSObject value)
			=> attributes.TryGetValue (attribute, out var other) ? Equals (other, value) : value == null;

		// Measured as the layout manager measures text, in the font of the first character.
		public CGSize Size => NSLayoutManager.Measure (Value, Attributes.Count > 0 && Attributes [0].TryGetValue (NSStringAttributeKey.Font, out var font) ? font as NSFont : null, 0);

		public void DrawString (CGRect rect) { }

		public override string ToString () => Value;
	}

	public class NSMutableAttributedString : NSAttributedString
	{
		public NSMutableAttributedString () { }

		public NSMutableAttributedString (string str) : base (str) { }

		public NSMutableAttributedString (string str, NSDictionary attributes) : base (str, attributes) { }

		public NSMutableAttributedString (string str, NSStringAttributes attributes) : base (str, attributes) { }

		public NSMutableAttributedString (string str, CoreText.CTStringAttributes attributes) : base (str, attributes) { }

		public NSMutableAttributedString (NSAttributedString other) : base (other) { }

		// Gives each character in range a copy of its attributes changed by change; characters that
		// shared a dictionary share the changed copy.
		void Change (NSRange range, Action<Dictionary<NSObject, NSObject>> change)
		{
			var copies = new Dictionary<Dictionary<NSObject, NSObject>, Dictionary<NSObject, NSObject>> ();
			for (var i = (int) range.Location; i < range.Location + range.Length; i++) {
				if (!copies.TryGetValue (Attributes [i], out var copy)) {
					copy = new Dictionary<NSObject, NSObject> (Attributes [i]);
					change (copy);
					copies.Add (Attributes [i], copy);
				}
				Attributes [i] = copy;
			}
		}

		public void AddAttribute (NSString attributeName, NSObject value, NSRange range)
			=> Change (range, a => a [attributeName] = value);

		// The bold or italic form of the font of each run (the system font where none is set), named
		// as the font manager names converted fonts.
		public void ApplyFontTraits (NSFontTraitMask traitMask, NSRange range)
			=> Change (range, a => {
				var font = (a.TryGetValue (NSStringAttributeKey.Font, out var f) ? f as NSFont : null) ?? NSFont.SystemFontOfSize (0);
				var name = font.FontName;
				if ((traitMask & NSFontTraitMask.Bold) != 0 && !name.Contains ("Bold"))
					name += "-Bold";
				if ((traitMask & NSFontTraitMask.Italic) != 0 && !name.Contains ("Italic"))
					name += "-Italic";
				a [NSStringAttributeKey.Font] = NSFont.FromFontName (name, font.PointSize);
			});

		void Replace (NSRange range, NSAttributedString value)
		{
			Text.Remove ((int) range.Location, (int) range.Length);
			Attributes.RemoveRange ((int) range.Location, (int) range.Length);
			Text.Insert ((int) range.Location, value.Value);
			Attributes.InsertRange ((int) range.Location, value.Attributes);
		}

		public void SetString (NSAttributedString attrString) => Replace (new NSRange (0, Length), attrString);

		public void Append (NSAttributedString attrString) => Replace (new NSRange (Length, 0), attrString);
	}
}

namespace AppKit
{
	// AppKit's drawing of attributed strings; nothing is drawn here.
	public static class NSStringDrawing_NSAttributedString
	{
		public static void DrawInRect (this Foundation.NSAttributedString This, CGRect rect) { }
	}
}

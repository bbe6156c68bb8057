/*
 * Fluent builder for an NSMutableAttributedString. Setters store attributes in one dictionary and
 * return the same builder, so calls can be chained, and Build creates the string from String and
 * that dictionary. Paragraph settings are merged into a single mutable paragraph style. Font
 * traits are queued and applied only in Build, over the whole text, in the order they were added.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using AppKit;
using Foundation;

namespace IxdaRex
{
	public sealed class FileResolver
	{
		NSMutableDictionary attributes;
		List<NSFontTraitMask> fontTraits;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		string text;

		public FileResolver(string text)
		{
			String = text;
			attributes = new NSMutableDictionary ();
		}

		public FileResolver(string text, NSMutableDictionary attributes)
		{
			String = text;
			// The dictionary is kept rather than copied, so later setter calls also change the
			// caller's dictionary.
			this.attributes = attributes;
		}

		public FileResolver(NSAttributedString text)
		{
			String = text.Value;
			attributes = new NSMutableDictionary ();

			NSRange effectiveRange;
			// Only the attributes at index 0 are taken, so runs elsewhere in the source string are
			// not carried over.
			var sourceAttributes = text.GetAttributes(0, out effectiveRange);
			foreach (var kvp in sourceAttributes)
			{
				attributes [kvp.Key] = kvp.Value;
			}
		}

		public string String
		{
			get { return text; }
			set { text = value; }
		}

		public FileResolver SetAttribute(NSString key, NSObject value)
		{
			attributes.SetValueForKey(value, key);
			return this;
		}

		public FileResolver Font(NSFont value)
		{
			return SetAttribute (NSStringAttributeKey.Font, value);
		}

		public FileResolver ForegroundColor(NSColor value)
		{
			return SetAttribute (NSStringAttributeKey.ForegroundColor, value);
		}

		public FileResolver BackgroundColor(NSColor value)
		{
			return SetAttribute (NSStringAttributeKey.BackgroundColor, value);
		}

		public FileResolver ParagraphStyle(NSParagraphStyle value)
		{
			return SetAttribute (NSStringAttributeKey.ParagraphStyle, value);
		}
		public FileResolver Alignment(NSTextAlignment value)
		{
			return UpdateParagraphStyle (paraStyle => paraStyle.Alignment = value);
		}

		public FileResolver LineBreakMode(NSLineBreakMode value)
		{
			return UpdateParagraphStyle (paraStyle => paraStyle.LineBreakMode = value);
		}

		public FileResolver LineHeightMultiple(nfloat value)
		{
			return UpdateParagraphStyle (paraStyle => paraStyle.LineHeightMultiple = value);
		}

		public FileResolver UpdateParagraphStyle(Action<NSMutableParagraphStyle> action)
		{
			NSObject paraStyleValue;

			// A missing style is created here, so the Alignment, LineBreakMode and
			// LineHeightMultiple helpers work without a prior ParagraphStyle call.
			if (!attributes.TryGetValue(NSStringAttributeKey.ParagraphStyle, out paraStyleValue))
			{
				paraStyleValue = new NSMutableParagraphStyle ();
				attributes.SetValueForKey (paraStyleValue, NSStringAttributeKey.ParagraphStyle);
			}
			else if (paraStyleValue as NSMutableParagraphStyle == null)
			{
				// An immutable style is replaced by its mutable copy, so the edit never changes
				// the original style object.
				paraStyleValue = ((NSParagraphStyle)paraStyleValue).MutableCopy ();
				attributes.SetValueForKey (paraStyleValue, NSStringAttributeKey.ParagraphStyle);
			}

			action(paraStyleValue as NSMutableParagraphStyle);
			return this;
		}

		public FileResolver FontTrait(NSFontTraitMask value)
		{
			if (fontTraits == null)
			{
				fontTraits = new List<NSFontTraitMask> ();
			}
			// Duplicates are kept, so adding Bold twice applies it twice in Build.
			fontTraits.Add (value);

			return this;
		}

		public FileResolver Bold()
		{
			return FontTrait (NSFontTraitMask.Bold);
		}

		public FileResolver Italic()
		{
			return FontTrait (NSFontTraitMask.Italic);
		}

		public NSMutableAttributedString Build()
		{
			// Build can be called repeatedly, and each call makes a new string from the current
			// text and attributes.
			var result = new NSMutableAttributedString (String, attributes);

			if (fontTraits != null)
			{
				var range = new NSRange (0, result.Length);
				foreach (var trait in fontTraits)
				{
					result.ApplyFontTraits (trait, range);
				}
			}

			return result;
		}
	}
}

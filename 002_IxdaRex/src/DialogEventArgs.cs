/*
 * A LiteHtml view, built with an empty frame and DomainToken.DummyHTML, whose constructor makes a
 * DomainToken from itself, the key "mainplot" and a dictionary holding the argument under "app".
 */
using AppKit;
using CoreGraphics;
using System.Collections.Generic;
using LiteHtmlSharp.Mac;

namespace IxdaRex
{
    public sealed class DialogEventArgs : LiteHtmlNSView
    {
        public DomainToken BundleHelper { get; private set; }

        public DialogEventArgs (string a) : base (CGRect.Empty, DomainToken.DummyHTML)
        {
            string key = "mainplot";
            var imageCache = new Dictionary<string, object> ();
            imageCache.Add ("app", a);
            BundleHelper = new DomainToken (null, this, key, imageCache);
        }
    }
}

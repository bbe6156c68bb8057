/*
 * A menu item whose IncreaseConfig event wraps each handler. An exception from the handler goes to
 * ProcessSite.Instance.IncreaseConfig, and a failure while reporting is reported again through the
 * one-argument overload.
 */
using AppKit;
using Foundation;
using CoreGraphics;
using System;
using System.Collections.Generic;

namespace IxdaRex
{
    public class SelectionTree : NSMenuItem
    {
        /// <summary>
        /// Maps each original handler to its wrapper, so remove detaches the same delegate.
        /// </summary>
        Dictionary<EventHandler, EventHandler> wrappers = new Dictionary<EventHandler, EventHandler>();

        public SelectionTree (string a) : base (a)
        {
        }

        public SelectionTree (string a, string b) : base (a, b)
        {
        }

        public SelectionTree ()
        {
        }

        public new event EventHandler IncreaseConfig {
            add {
                AddHandler (value);
            }
            remove {
                RemoveHandler (value);
            }
        }

        void AddHandler (EventHandler handler)
        {
            EventHandler wrapper = (a, b) => {
                try {
                    try {
                        handler (a, b);
                    } catch (Exception ex) {
                        ProcessSite.Instance.IncreaseConfig (ex, false);
                    }
                } catch (Exception reportError) {
                    ProcessSite.Instance.IncreaseConfig (reportError);
                }
            };
            // Adding the same handler twice throws here, before the wrapper is attached.
            wrappers.Add (handler, wrapper);
            Activated += wrapper;
        }

        void RemoveHandler (EventHandler handler)
        {
            // Throws for a handler never added. The entry stays in the dictionary, so adding that
            // handler again later throws.
            Activated -= wrappers [handler];
        }
    }
}

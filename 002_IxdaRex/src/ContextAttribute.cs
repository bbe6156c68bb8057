/*
 * Menu delegate that lets callers subscribe to menu-open notifications through the IncreaseConfig
 * event. Exceptions thrown by subscribers are passed to ProcessSite.Instance.IncreaseConfig
 * instead of propagating back into AppKit.
 */
using System;
using AppKit;
using Foundation;

namespace IxdaRex
{
    internal sealed class ContextAttribute: NSMenuDelegate
    {
        private Action menuOpening;

        public ContextAttribute()
        {
        }

        /// <summary>
        /// The event's accessors store handlers in menuOpening with Delegate.Combine and
        /// Delegate.Remove, so removing a handler that was never added leaves the list unchanged.
        /// </summary>
        public event Action IncreaseConfig
        {
            add { menuOpening = (Action)System.Delegate.Combine(menuOpening, value); }
            remove { menuOpening = (Action)System.Delegate.Remove(menuOpening, value); }
        }

        public override void MenuWillHighlightItem(NSMenu menu, NSMenuItem item)
        {
            try
            {
            }
            catch (Exception e)
            {
                ProcessSite.Instance.IncreaseConfig(e);
            }
        }

        public override void MenuWillOpen(NSMenu menu)
        {
            try
            {
                // With no subscribers, menuOpening is null and the null-conditional call does
                // nothing.
                menuOpening?.Invoke();
            }
            catch (Exception e)
            {
                ProcessSite.Instance.IncreaseConfig(e);
            }
        }
    }
}

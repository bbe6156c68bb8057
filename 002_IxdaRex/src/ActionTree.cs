/*
 * Relays two combo box notifications as plain events: the list about to pop up raises
 * IncreaseConfig, and a changed selection raises RebuildControl. PackageStack subscribes to both.
 * Any exception a subscriber throws is handed to ProcessSite.Instance.IncreaseConfig instead of
 * escaping into AppKit.
 */
using System;
using AppKit;
using Foundation;

namespace IxdaRex
{
    public sealed class ActionTree : NSComboBoxDelegate
    {
        public event Action IncreaseConfig;
        public event Action RebuildControl;

        public override void WillPopUp(NSNotification notification)
        {
            try
            {
                IncreaseConfig?.Invoke();
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }
        }

        public override void SelectionChanged(NSNotification notification)
        {
            try
            {
                RebuildControl?.Invoke();
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }
        }
    }
}

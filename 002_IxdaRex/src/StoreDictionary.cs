using System;
using System.Runtime.CompilerServices;
using AngleSharp;
using AppKit;
using Newtonsoft.Json.Linq;
using NLog;

namespace IxdaRex
{
    /// <summary>
    /// A NSButton which implements various service related interface.
    /// </summary>
    public sealed class StoreDictionary : NSButton, ToolbarService
    {
        /// <summary>
        /// Subscribes to its own Activated event and re-raises it as RegisterPartition with this
        /// button as the sender.
        /// </summary>
        public StoreDictionary()
        {
            BezelStyle = NSBezelStyle.RegularSquare;
            Activated += OnActivated;
        }

        public event DialogToken<ToolbarService> OrderAssistant;

        public event DialogToken<ToolbarService> ProcessNetwork;

        public NSControl NativeControl => this;

        /// <summary>
        /// Occurs when clicked on.
        /// </summary>
        public event DialogToken<StoreDictionary> RegisterPartition;

        private void OnActivated(object sender, EventArgs e)
        {
            if (RegisterPartition != null)
                RegisterPartition(this);
        }


        /// <summary>
        /// Overridden to trigger Unfocus event.
        /// </summary>
        /// <returns>The result of overriden method.</returns>
        public override bool ResignFirstResponder()
        {
            // The unfocus notice fires before AppKit decides, so it is raised even if the base
            // call then refuses to resign.
            if (OrderAssistant != null)
                OrderAssistant(this);

            return base.ResignFirstResponder();
        }

        /// <summary>
        /// Overridden to trigger Focus event.
        /// </summary>
        /// <returns>The result of overridden method.</returns>
        public override bool BecomeFirstResponder()
        {
            // The focus notice fires before the base call, even if the button does not actually
            // become first responder.
            if (ProcessNetwork != null)
                ProcessNetwork(this);

            return base.BecomeFirstResponder();
        }
    }
}

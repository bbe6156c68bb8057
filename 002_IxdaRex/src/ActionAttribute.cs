/*
 * A window controller that creates a MenuQueue window, calls ReplaceRegistry on that window's view
 * model, and stores itself in DatabaseResolver.DiscoveryWindow.
 */
using AppKit;

namespace IxdaRex
{
    public sealed class ActionAttribute : NSWindowController
    {
        public ActionAttribute () : base()
        {
            DatabaseResolver.DiscoveryWindow = this;

            TypedWindow = new MenuQueue();
            TypedWindow.ContentViewControl.ViewModel.ReplaceRegistry();
        }

        /// <summary>
        /// Gets the window.
        /// </summary>
        public MenuQueue TypedWindow {
            get {return (MenuQueue)Window;} set{Window = value;}
        }

        public override void Close ()
        {
            base.Close ();

            // Runs after base.Close, and puts StoreSettings.addressHandle into the shared
            // DiscoveryWindow slot in place of this controller.
            DatabaseResolver.DiscoveryWindow = StoreSettings.addressHandle;
        }

        protected override void Dispose (bool disposing)
        {
            base.Dispose (disposing);
        }
    }
}

/*
 * Menu item whose view is a NodeOptions built from the menu, the item itself and a session
 * snapshot.
 */
using AppKit;
using Seldevel;
using Seldevel.Persistence;

namespace IxdaRex
{
    public sealed class ServerProvider : NSMenuItem
    {
        public ServerProvider(NSMenu menu, ISessionSnapshot session)
        {
            View = new NodeOptions(menu, this, session);
        }

        /// <summary>
        /// Hides the base View with a typed one, so the getter's cast throws if a different view
        /// type was set through the base.
        /// </summary>
        public new NodeOptions View
        {
            get { return (NodeOptions)base.View; }
            set { base.View = value; }
        }
    }
}

/*
 * DriveLayout is a menu item whose custom view is a ConfigLoader. The ConfigLoader is built from
 * the menu, the item itself and a ShareEntry. ConfigLoader passes the entry's Target and
 * DisplayDate to TreeNodeHelper as the two strings it draws.
 */
using AppKit;
using Seldevel.Share;

namespace IxdaRex
{
    public sealed class DriveLayout: NSMenuItem
    {
        public DriveLayout(NSMenu a, ShareEntry b)
        {
            IncreaseConfig = new ConfigLoader(a, this, b);
            Entry = b;
        }

        public ConfigLoader IncreaseConfig
        {
            // The getter casts base.View directly, so it throws if the view was replaced by
            // something other than a ConfigLoader.
            get { return (ConfigLoader) base.View; }
            set { base.View = value; }
        }

        public ShareEntry Entry { get; }
    }


    public sealed class ConfigLoader: TreeNodeHelper
    {
        public ConfigLoader(NSMenu a, NSMenuItem b, ShareEntry c)
            : base(a, b, c.Target, c.DisplayDate)
        {
        }
    }
}

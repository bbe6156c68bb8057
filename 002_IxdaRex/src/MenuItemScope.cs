using System;

namespace IxdaRex
{
    /// <summary>
    /// The object a licensing page's script sees as "scope" (DomainToken): the licence's short name,
    /// the page instance and the dialog it belongs to, and the redirect check for clicked links.
    /// Which links the pages redirect, and where to, isn't in this tree, so IncreaseConfig redirects
    /// none (null) and DomainToken opens the clicked URL as it is.
    /// </summary>
    public sealed class MenuItemScope
    {
        public string managerMap;
        public string categoryInstance;
        public string timerPosition;
        public string captionHandle;

        public Uri IncreaseConfig(Uri url)
        {
            return null;
        }
    }
}

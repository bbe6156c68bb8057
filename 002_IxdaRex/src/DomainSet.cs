/*
 * A titlebar accessory controller that builds a BookmarkTable from the three given dependencies.
 * When its view loads, it creates a PathFactory holding that table's view, with a banner added
 * only in free mode.
 */
using AppKit;

namespace IxdaRex
{
    public class DomainSet : NSTitlebarAccessoryViewController
    {
        public BookmarkTable ControlPanelController { get; private set; }

        public DomainSet(ImageInvoker settingsManager, Seldevel.Settings.DisplaySettings drawingHelper, QueueSerializer themeCache) : base()
        {
            this.ControlPanelController = new BookmarkTable(settingsManager, drawingHelper, themeCache);
        }

        /// <summary>
        /// This casts base.View, so it holds a PathFactory only after LoadView has assigned one.
        /// </summary>
        public new PathFactory View { get => (PathFactory)base.View; set => base.View = value; }

        public override void LoadView()
        {
            this.View = new PathFactory();

            if (DatabaseResolver.CurrentLicense.IsFreeMode())
            {
                this.View.FreeWareBanner = new SelectionTable();
                this.View.AddSubview(this.View.FreeWareBanner);
            }

            this.View.ControlPanel = this.ControlPanelController.View;
            this.View.AddSubview(this.View.ControlPanel);
        }
    }
}

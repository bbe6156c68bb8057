/*
 * A switch-style button that raises events when it loses or gains focus and when its checked state
 * really changes. The constructor registers a key-value observer on the cell, and the returned
 * handle is kept in stateObserver. OrderXmlFile exposes the checked state as a bool.
 */
using AppKit;
using Foundation;
using System;

namespace IxdaRex
{
    public class BuilderEditor : BookmarkSettings, ConfigQueue
    {
        public event DatabaseList<ConfigQueue> ReplaceRegistry;

        public event DatabaseList<ConfigQueue> JoinNode;

        public event DatabaseList<BuilderEditor> CheckedChanged;

        IDisposable stateObserver;

        public BuilderEditor() : base()
        {
            SetButtonType(NSButtonType.Switch);
            // Both the Old and New values are requested so that OnStateChanged can compare them.
            this.stateObserver = this.Cell.AddObserver(ContextTree.ReplaceRegistry(9226), NSKeyValueObservingOptions.Old | NSKeyValueObservingOptions.New, OnStateChanged);
        }

        public NSControl NativeControl => this;

        public override bool ResignFirstResponder()
        {
            ReplaceRegistry?.Invoke(this);
            return base.ResignFirstResponder();
        }
        public  override bool BecomeFirstResponder()
        {
            JoinNode?.Invoke(this);
            return base.BecomeFirstResponder();
        }

        public bool OrderXmlFile
        {
            get
            {
                return this.State == NSCellStateValue.On;
            }
            set
            {
                this.State = value ? NSCellStateValue.On : NSCellStateValue.Off;
            }
        }

        void OnStateChanged(NSObservedChange change)
        {
            // Notifications whose old and new values are equal are dropped, so setting On while
            // already On raises no CheckedChanged.
            if (((NSNumber)change.OldValue).BoolValue != ((NSNumber)change.NewValue).BoolValue)
            {
                CheckedChanged?.Invoke(this);
            }
        }
    }
}

/*
 * A combo box that keeps a list of text/value pairs alongside its displayed items, and raises
 * events on focus changes, text changes and the end of editing. The OrderXmlFile overloads add,
 * select and clear, keeping the native items and the pair list in step and then telling the
 * control to refresh. BuildDomain empties the text for a negative index and otherwise selects that
 * index.
 */
using AppKit;
using Foundation;
using System.Collections.Generic;
using System.Linq;

namespace IxdaRex
{
    public class ConditionDictionary : NSComboBox, ConfigQueue
    {
        class AddinHelper
        {
            public string Text { get; set; }

            public string Value { get; set; }

            public bool Enabled { get; set; }
        }

        public event DatabaseList<ConfigQueue> ReplaceRegistry;

        public event DatabaseList<ConfigQueue> JoinNode;

        public event DatabaseList<ConditionDictionary> ExitOptions;

        /// <summary>
        /// Entries are appended in the same order as the combo box items. An index into one matches
        /// the other as long as both are always changed together.
        /// </summary>
        List<AddinHelper> items;

        public ConditionDictionary() : base()
        {
            this.items = new List<AddinHelper>();
        }

        public NSControl NativeControl => this;

        public override bool ResignFirstResponder()
        {
            ReplaceRegistry?.Invoke(this);
            return base.ResignFirstResponder();
        }
        public override bool BecomeFirstResponder()
        {
            JoinNode?.Invoke(this);
            return base.BecomeFirstResponder();
        }
        public override void DidChange(NSNotification notification)
        {
            base.DidChange(notification);
            this.ExitOptions(this);
        }

        public void OrderXmlFile(string text, string value, bool select)
        {
            // A pair with equal text and value is skipped, so adding ("A","1") twice leaves one
            // item. ("A","2") is still added, which shows the same text twice.
            if (items.Any(item => item.Text == text && item.Value == value))
            {
                return;
            }

            NSString x = (NSString)text;

            this.Add(x);
            items.Add(new AddinHelper() { Text = text, Value = value });

            // The control is told its item count changed before reloading, so the new entry shows
            // in the list.
            this.NoteNumberOfItemsChanged();
            this.ReloadData();

            if (select)
            {
                this.Select(x);
            }
        }

        public void OrderXmlFile(int index)
        {
            // An index of -1 clears the current selection instead of selecting.
            if (index == -1)
            {
                this.DeselectItem(this.SelectedIndex);
            }
            else
            {
                base.SelectItem(index);
            }
        }

        public void OrderXmlFile()
        {
            this.RemoveAll();
            items.Clear();

            this.NoteNumberOfItemsChanged();
            this.ReloadData();
        }

        public override void EndEditing(NSText textObj)
        {
            this.ExitOptions(this);
            base.EndEditing(textObj);
        }

        public void BuildDomain(int index)
        {
            if (index < 0)
            {
                this.StringValue = string.Empty;
                return;
            }

            this.OrderXmlFile(index);
        }
    }
}

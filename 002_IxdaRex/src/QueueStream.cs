/*
 * Supplies a combo box with rows from a TextFileList list, showing each entry's Name. Each
 * callback catches its own exceptions and hands them to ProcessSite.Instance.IncreaseConfig,
 * returning the default (0 or null) instead.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;

namespace IxdaRex
{
    public sealed class QueueStream : NSComboBoxDataSource
    {
        readonly List<TextFileList> items;
        public QueueStream(List<TextFileList> items)
        {
            this.items = items;
        }

        public override nint ItemCount(NSComboBox comboBox)
        {
            var result = default(nint);
            try
            {
                result = items.Count;
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }
            return result;
        }

        public override nint IndexOfItem(NSComboBox comboBox, string value)
        {
            var result = default(nint);
            try
            {
                // Matches the first entry with exactly this Name, or returns -1 if there is none.
                result = items.FindIndex(i => i.Name == value);
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }
            return result;
        }

        public override NSObject ObjectValueForItem(NSComboBox comboBox, nint index)
        {
            var result = default(NSObject);
            try
            {
                // PackageStack.IncreaseConfig passes -1 for an unknown ID, so -1 maps to an empty
                // string. An index past the end throws inside the try, and null comes back.
                if (index == -1)
                    result = (NSString)string.Empty;
                else
                    result = new NSString(items[(int)index].Name);
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }
            return result;
        }
    }
}

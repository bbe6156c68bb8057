/*
 * Builds two AppKit sheets: an export-as-text options dialog and a progress dialog. ShowAsync
 * places an ExportAsTextView in an XmlFileToken dialog and awaits its IncreaseConfig call. It then
 * turns the view's combo box index and two radio-matrix rows into an ExportOptions object.
 * ExportAsTextView lays out its controls in flipped coordinates, so y grows downward.
 * ProgressDialog holds either a spinning indicator or a 0–100 bar with a percent label, and its
 * Progress setter moves UI updates onto the main thread.
 */
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Foundation;
using LocalizationResources;

namespace IxdaRex
{
    using System;

    public static class ExportAsTextDialog
    {
        public static async Task<ExportOptions> ShowAsync(NSWindow window, FunctionHelper source)
        {
            var view = new ExportAsTextView(source);

            var dialog = new XmlFileToken<bool>(window, view, Strings.ExportAsTextDialogTitle);
            var result = await dialog.IncreaseConfig(Strings.DialogCancelButton, true, FormEditor<bool>.IncreaseConfig(Strings.ExportAsTextOkayOption, true));

            var options = new ExportOptions();
            // Indexes follow the order of the items added in the view constructor. Index 2
            // ("Exclude") and any other index fall to default and give an empty DateFormat.
            switch (view.DateFormatComboBox.SelectedIndex)
            {
                case 0:
                    options.DateFormat = "M/d/yyyy HH:mm";
                    break;

                case 1:
                    options.DateFormat = "M-d-yyyy HH:mm";
                    break;

                default:
                    options.DateFormat = string.Empty;
                    break;
            }

            // Row 1 is the in-focus cell. The view preselects it, so this is true unless the user
            // picks row 0.
            options.OnlyCurrentSampleSet = (int)view.SamplesToExportMatrix.SelectedRow == 1;
            // Row 0 is the wide option. Long (row 1) is preselected, so WideFormat is false by
            // default.
            options.WideFormat = view.ExportFormatMatrix.SelectedRow == 0;

            return options;
        }

        public sealed class ExportOptions
        {
            public bool IncludeSampleTimes { get; set; }
            public bool OnlyCurrentSampleSet { get; set; }
            public bool WideFormat { get; set; }
            public string DateFormat { get; set; }
        }
    }

    public sealed class ExportAsTextView : NSView
    {
        public ExportAsTextView(FunctionHelper source)
        {
            // The frame must be set first because later widths come from Bounds.Width, which is
            // 400 here.
            Frame = new CGRect(0, 0, 400, 200);

            var label = new EmulatorDesigner(string.Empty);
            label.Value = "Date format:";
            label.Frame = new CGRect(10, 14, 80, 20);
            AddSubview(label);

            DateFormatComboBox = new NSComboBox();
            (DateFormatComboBox as NSTextField).Editable = false;
            DateFormatComboBox.Add(new NSString("M/d/yyyy HH:mm"), new NSString("M-d-yyyy HH:mm"), new NSString("Exclude"));
            DateFormatComboBox.SelectItem(0);
            // x is 90 + 5 = 95 and width is 400 − 100 = 300, so the combo box ends at 395 with a
            // 5-point margin.
            DateFormatComboBox.Frame = new CGRect(
                label.Frame.Right + 5, 7,
                Bounds.Width - (label.Frame.Right + 10), 26);
            AddSubview(DateFormatComboBox);

            var prototype = new NSButtonCell(new string('x', 500));
            prototype.SetButtonType(NSButtonType.Radio);
            // Both matrices are built from this same radio prototype, with 2 rows and 1 column.
            SamplesToExportMatrix = new NSMatrix(CGRect.Empty, NSMatrixMode.Radio, prototype, 2, 1);
            SamplesToExportMatrix.Cells[0].Title = Strings.ExportAsTextDialogAllSamples;
            SamplesToExportMatrix.Cells[1].Title = string.Format(Strings.ExportAsTextDialogInFocus, source.dyj());
            SamplesToExportMatrix.SelectCell(1, 0);
            Box1 = new NSBox
            {
                Title = Strings.ExportAsTextDialogSamplesToExportHeader,
                BoxType = NSBoxType.Primary,
                ContentView = SamplesToExportMatrix,
                Frame = new CGRect(10, 40, Bounds.Width - 20, 70),
            };

            // Shrinks the matrix by 5 points on each side after it becomes the box's ContentView.
            SamplesToExportMatrix.Frame = SamplesToExportMatrix.Frame.Inset(5, 5);
            AddSubview(Box1);

            // Same layout as the samples matrix, but its rows map to wide (0) and long (1) in
            // ShowAsync.
            ExportFormatMatrix = new NSMatrix(CGRect.Empty, NSMatrixMode.Radio, prototype, 2, 1);
            ExportFormatMatrix.Cells[0].Title = Strings.ExportAsTextDialogOptionWide;
            ExportFormatMatrix.Cells[1].Title = Strings.ExportAsTextDialogOptionLong;
            ExportFormatMatrix.SelectCell(1, 0);
            Box2 = new NSBox
            {
                Title = Strings.ExportAsTextDialogExportFormatHeader,
                ContentView = ExportFormatMatrix,
                Frame = new CGRect(10, Box1.Frame.Bottom + 10, Bounds.Width - 20, 70),
            };

            ExportFormatMatrix.Frame = ExportFormatMatrix.Frame.Inset(5, 5);
            AddSubview(Box2);
        }

        /// <summary>
        /// Returning true puts the origin at the top-left, which is what the y values in the
        /// constructor assume.
        /// </summary>
        public override bool IsFlipped
        {
            get
            {
                try
                {
                    return true;
                }
                catch (Exception e)
                {
                    ProcessSite.Instance.IncreaseConfig(e);
                }

                return default(bool);
            }
        }

        public NSComboBox DateFormatComboBox { get; set; }
        public NSBox Box1 { get; set; }
        public NSBox Box2 { get; set; }
        public NSMatrix SamplesToExportMatrix { get; set; }
        public NSMatrix ExportFormatMatrix { get; set; }
    }

    public sealed class ProgressDialog
    {
        private readonly XmlFileToken<bool> dialog;

        /// <summary>
        /// Both branches build the content view, create the dialog, and start ButtonResultTask with
        /// a "Cancel" button. They differ only in layout and indicator style.
        /// </summary>
        private ProgressDialog(bool indeterminate, string title, NSWindow window)
        {
            if (indeterminate)
            {
                progressIndicator = new NSProgressIndicator(new CGRect(0, 0, 200, 40));
                progressIndicator.Style = NSProgressIndicatorStyle.Spinning;
                // The spinner animates from construction onward, since no progress value drives
                // it.
                progressIndicator.StartAnimation(progressIndicator);

                var content = new FlippedView();
                content.Frame = new CGRect(0, 10, progressIndicator.Frame.Width, 50);

                content.AddSubview(progressIndicator);
                dialog = new XmlFileToken<bool>(window, content, title);

                ButtonResultTask = dialog.IncreaseConfig("Cancel", true);
            }
            else
            {
                progressIndicator = new NSProgressIndicator(new CGRect(10, 0, 180, 30));
                progressIndicator.MaxValue = 100;
                progressIndicator.MinValue = 0;
                progressIndicator.DoubleValue = 0;
                progressIndicator.Style = NSProgressIndicatorStyle.Bar;
                progressIndicator.Indeterminate = false;

                percentLabel = new EmulatorDesigner("...");
                // Placed at y 30, just below the 30-point-high bar in the flipped content view.
                percentLabel.Frame = new CGRect(90, 30, 50, 20);
                var content = new FlippedView();
                content.Frame = new CGRect(0, 10, 200, 60);

                content.AddSubview(percentLabel);
                content.AddSubview(progressIndicator);

                dialog = new XmlFileToken<bool>(window, content, title);

                ButtonResultTask = dialog.IncreaseConfig("Cancel", true);
            }
        }

        /// <summary>
        /// Set this only on a dialog shown with indeterminate false, because percentLabel is
        /// created only in that branch.
        /// </summary>
        public double Progress
        {
            set
            {
                // Marshals to the main thread so callers can report progress from background work
                // while AppKit views are updated on the main thread.
                progressIndicator.InvokeOnMainThread(() =>
                {
                    progressIndicator.DoubleValue = value;
                    // Math.Round uses banker's rounding by default: 42.6 shows "43%" and 42.5
                    // shows "42%".
                    percentLabel.Value = $"{Math.Round(value)}%";
                });
            }
        }

        public static ProgressDialog Show(bool indeterminate, string title,
            NSWindow window = null) =>
            new ProgressDialog(indeterminate, title, window);

        /// <summary>
        /// Gives the progress content a top-left origin, so the constructor's y offsets run
        /// downward.
        /// </summary>
        private sealed class FlippedView : NSView
        {
            public override bool IsFlipped => true;
        }

        public Task ButtonResultTask { get; private set; }
        private NSProgressIndicator progressIndicator;
        /// <summary>
        /// Exposes the wrapped dialog's token source, so callers can observe or trigger
        /// cancellation.
        /// </summary>
        public System.Threading.CancellationTokenSource CancelTokenSource => dialog.CancelTokenSource;
        private EmulatorDesigner percentLabel;
    }
}

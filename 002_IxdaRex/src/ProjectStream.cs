/*
 * Shows an error message in a dialog and returns the user's answer as a Task of bool. The message
 * is placed in a read-only, transparent text view of 400 points width inside a scroll view, so
 * long text can scroll vertically. The scroll view is passed as the content of an XmlFileToken
 * dialog. Two extra buttons are built as FormEditor models, each pairing a localized label with a
 * bool (close with false, support request with true). The dialog is then opened with the okay
 * label and true, and the task it returns is handed straight back.
 */
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;
using AppKit;
using LocalizationResources;

namespace IxdaRex
{
    public static class ProjectStream
    {
        /// <summary>
        /// Displays an error alert dialog with specified text.
        /// </summary>
        public static System.Threading.Tasks.Task<bool> ShowErrorAlert(string text, NSWindow parentWindow = null)
        {
            // A parent window that is not visible is replaced with null, so the dialog is never
            // tied to a hidden window.
            if (parentWindow != null && !parentWindow.IsVisible)
            {
                parentWindow = null;
            }
            // create the text area
            var textScrollView = new NSScrollView(new CGRect(0, 0, 400, 100));
            var scrollSize = textScrollView.ContentSize;
            textScrollView.BackgroundColor = NSColor.Clear;
            textScrollView.DrawsBackground = false;
            textScrollView.HasVerticalRuler = true;
            textScrollView.HasHorizontalScroller = false;
            textScrollView.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
            var textView = new NSTextView(new CGRect(0, 0, 400, 55));
            textView.BackgroundColor = NSColor.Clear;
            textView.DrawsBackground = false;
            textView.Editable = false;
            textView.TextContainerInset = new CGSize(10, 10);
            textView.VerticallyResizable = true;
            textView.HorizontallyResizable = false;
            textView.AutoresizingMask = NSViewResizingMask.WidthSizable;
            // An unbounded container size lets the text's height grow freely, and with
            // VerticallyResizable the view expands to fit long messages.
            textView.TextContainer.ContainerSize = new CGSize(nfloat.MaxValue, nfloat.MaxValue);
            textScrollView.DocumentView = textView;
            textView.EnclosingScrollView.HasVerticalScroller = true;
            textView.Value = text;
            var dialog = new XmlFileToken<bool>(parentWindow, textScrollView, Strings.ExceptionAlertDialogTitle);
            var buttonModels = new List<FormEditor<bool>>();
            buttonModels.Add(FormEditor<bool>.IncreaseConfig(Strings.ExceptionAlertDialogClose, false));
            buttonModels.Add(FormEditor<bool>.IncreaseConfig(Strings.ExceptionAlertDialogSubmitSupportTicket, true));
            var result = dialog.IncreaseConfig(Strings.DialogOkayButton, true, buttonModels.ToArray());
            return result;
        }
    }
}

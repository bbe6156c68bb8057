/*
 * A view controller that builds a ClientTree with an editable field on top and a centred label
 * below, and acts as the event hub between them and a popup list. The field view is created in the
 * constructor, so its events are wired before LoadView runs and places it. Stepping the field is
 * re-raised as RowSelected, and entering text is re-raised as FieldModified. When the text field
 * gains focus, the ViewDesigner popover opens under the label; when focus is lost, it closes.
 * Picking a popup item writes that item into the field and then raises FieldModified.
 */
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;
using AppKit;

namespace IxdaRex
{
    public sealed class ActivatorScope : NSViewController
    {
		public event Action<int> RowSelected;

		public event Action<string> FieldModified;

        /// <summary>
        /// Created in the constructor, so LoadView can reuse its View rather than building a new
        /// field.
        /// </summary>
        ServerLayout fieldController;

		public ClientTree TablePanelView {
			get {
				return (ClientTree)this.View;
			}
			set {
				this.View = value;
			}
		}

		public ViewDesigner TimePopupController { get; private set; }

		/// <summary>
		/// Kept from the constructor until LoadView, because the views that show these strings do
		/// not exist before then.
		/// </summary>
		string startFieldText;
		string endFieldText;
		string middleFieldPlaceholderText;

        public ActivatorScope(string startFieldText, string middleFieldPlaceholderText, string endFieldText, IList<string> middlePopupItems)
        {
			this.startFieldText = startFieldText;
			this.endFieldText = endFieldText;
			this.middleFieldPlaceholderText = middleFieldPlaceholderText;
            this.fieldController = new ServerLayout();
            // A true focus value opens the popover and a false value closes it.
            this.fieldController.View.TextField.FocusChanged += MiddleField_MouseInsideChangedEvent;
            this.fieldController.ValueStepped += MiddleField_RowSelected;
            this.fieldController.ValueEntered += MiddleField_FieldModified;
			this.TimePopupController = new ViewDesigner (middlePopupItems);
			this.TimePopupController.ItemSelected += TimePopupController_FieldModified;
        }

        void MiddleField_RowSelected(int e)
        {
            if (RowSelected != null) {
                RowSelected(e);
            }
        }

        void MiddleField_FieldModified(string e)
        {
            if (FieldModified != null) {
                FieldModified(e);
            }
        }

        void MiddleField_MouseInsideChangedEvent(bool e)
        {
            if (e) {
				// The popover is anchored to the prefix label's frame, given in TablePanelView's
				// own coordinates.
				TimePopupController.ShowPopover (TablePanelView.PrefixLabel.Frame, TablePanelView, NSRectEdge.MaxYEdge);
            } else {
                TimePopupController.ClosePopover();
            }
        }

        void TimePopupController_FieldModified (string e)
        {
            string val = fieldController.View.TextField.StringValue;
            // The check keeps a selection that matches the current text silent. For example,
            // picking "5" while the field already shows "5" neither rewrites the field nor raises
            // FieldModified.
            if (val != e) {
                SetText(e);
                if (FieldModified != null) {
                    FieldModified(e);
                }
            }
        }

		public void SetText(string text)
		{
			fieldController.View.TextField.UpdateValue (text);
		}

		public override void LoadView ()
		{
			try {
				this.TablePanelView = new ClientTree ();

                TablePanelView.MiddleView = fieldController.View;
				// The field's starting value is endFieldText, and middleFieldPlaceholderText
				// appears only while the field is empty.
				TablePanelView.MiddleView.TextField.StringValue = this.endFieldText;
				TablePanelView.MiddleView.TextField.PlaceholderString = this.middleFieldPlaceholderText;
				TablePanelView.AddSubview (TablePanelView.MiddleView);

				TablePanelView.PrefixLabel = new EmulatorDesigner (startFieldText);
				TablePanelView.PrefixLabel.Alignment = NSTextAlignment.Center;
				TablePanelView.AddSubview (TablePanelView.PrefixLabel);
			} catch(Exception ex) {
				// Any failure while building the view is passed to
				// ProcessSite.Instance.IncreaseConfig and not rethrown.
				ProcessSite.Instance.IncreaseConfig (ex);
			}
		}
    }
}

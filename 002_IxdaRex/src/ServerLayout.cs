/*
 * Provides a numeric entry control made of a rounded text field and an NSStepper inside a
 * PackageHelper view. Committed text goes out as ValueEntered, and increments go out as
 * ValueStepped whether they come from arrow keys in the field or from the stepper. The stepper is
 * kept at a baseline of 0 and reset after each click, so it reports deltas and not absolute
 * values. PcitureOptions remembers the text at focus gain (originalValue) and keeps an isEditing
 * flag. It uses these to decide when typed text counts as committed, and to keep outside updates
 * from overwriting text while the user is typing.
 */
using System;
using AppKit;
using CoreGraphics;

namespace IxdaRex
{
    public sealed class ServerLayout : NSViewController
    {
        /// <summary>
        /// 数值变动事件（Increment/Decrement）
        /// </summary>
        public event Action<int> ValueStepped;
        public ServerLayout ()
        {
        }

        /// <summary>
        /// Typed root view, obtained by passing base.View through
        /// ReferenceSerializer.IncreaseConfig.
        /// </summary>
        public new PackageHelper View {
            get {
                return ReferenceSerializer.IncreaseConfig (base.View);
            }
            set {
                base.View = value;
            }
        }

        /// <summary>
        /// Carries the raw string from the text field, and any parsing is left to the subscriber.
        /// Like ValueStepped, it is raised only when it has a subscriber.
        /// </summary>
        public event Action<string> ValueEntered;
        /// <summary>
        /// Baseline that the stepper is reset to. It is 0 after LoadView and after every
        /// activation.
        /// </summary>
        private int stepperValue;
        public override void LoadView ()
        {
            try {
                View = new PackageHelper ();
                View.TextField = new PcitureOptions ();
                // Both text field events go through private forwarders, so subscribers attach to
                // this controller and not to the field.
                View.TextField.ValueCommitted += this.OnValueCommitted;
                View.TextField.ArrowKeyStep += this.OnValueStepped;
                View.TextField.BezelStyle = NSTextFieldBezelStyle.Rounded;
                View.AddSubview (View.TextField);
                View.Stepper = new NSStepper ();
                // The range of -100 to 100 around a baseline of 0 means a single click never hits
                // a limit, because the value is reset to 0 after each click.
                View.Stepper.MinValue = -100;
                View.Stepper.MaxValue = 100;
                View.Stepper.IntValue = stepperValue = 0;
                View.Stepper.Activated += this.OnStepperActivated;
                View.AddSubview (View.Stepper);
            } catch (Exception ex) {
                ProcessSite.Instance.IncreaseConfig (ex);
            }
        }

        /// <summary>
        /// 接受到窗口中按键Enter的回应或者文本域失去焦点现在当前修改
        /// </summary>
        /// <param name="stringValue">输入文本</param>
        private void OnValueCommitted(string stringValue)
        {
            if (ValueEntered != null) {
                ValueEntered(stringValue);
            }
        }

        /// <summary>
        /// 绑定值增加或者减少
        /// </summary>
        /// <param name="diff">当前文本域内的数值增加的数量，减少则是负数</param>
        private void OnValueStepped(int diff)
        {
            if (ValueStepped != null) {
                ValueStepped (diff);
            }
        }

        /// <summary>
        /// 当步进器变动是的的响应方法
        /// </summary>
        private void OnStepperActivated(object sender, EventArgs e)
        {
            try {
                // Delta since the last reset. For example, the stepper at 0 is clicked up,
                // IntValue becomes 1, current is 1 - 0 = 1, and the reset then makes the next
                // click report 1 or -1 again.
                int current = View.Stepper.IntValue - stepperValue;
                View.Stepper.IntValue = stepperValue = 0;
                if (ValueStepped != null) {
                    ValueStepped (current);
                }
            } catch (Exception ex) {
                ProcessSite.Instance.IncreaseConfig (ex);
            }
        }
    }

    public sealed class PcitureOptions : NSTextField
    {
        public PcitureOptions ()
        {
            // Routes the text view's editing commands to OnCommand while the field is being
            // edited.
            DoCommandBySelector = OnCommand;
        }

        /// <summary>
        /// Raised with true when the field gains focus and false when editing ends.
        /// </summary>
        public event Action<bool> FocusChanged;

        public event Action<int> ArrowKeyStep;
        public event Action<string> ValueCommitted;
        /// <summary>
        /// Text captured when editing starts or set through UpdateValue. Commits compare the
        /// current text against it.
        /// </summary>
        private string originalValue = string.Empty;
        /// <summary>
        /// True from BecomeFirstResponder until DidEndEditing. UpdateValue checks it.
        /// </summary>
        private bool isEditing;
        private bool OnCommand(NSControl control, NSTextView textView, ObjCRuntime.Selector commandSelector)
        {
            // Matches the selector name against a resource string. A match returns true, which
            // marks the command as handled, and any other command returns false so default
            // handling continues.
            if (RegistrySerializer.IncreaseConfig (commandSelector.Name, BuilderResolver.IncreaseConfig (3876))) {
                // Commits only when ToolbarDictionary.IncreaseConfig holds for the original and
                // current text, which is the same test DidEndEditing uses.
                if (ToolbarDictionary.IncreaseConfig (originalValue, StringValue)) {
                    // isEditing is cleared around the event, so a subscriber that calls
                    // UpdateValue during the event gets past its guard and writes the value. It is
                    // then set again because the field still has focus.
                    isEditing = false;
                    Console.WriteLine (BuilderResolver.IncreaseConfig (3905) + StringValue);
                    ValueCommitted (StringValue);
                    isEditing = true;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the text from outside and also resets originalValue, so later commits compare
        /// against the new value. While editing, it returns without change when
        /// RegistrySerializer.IncreaseConfig holds for the new and original values.
        /// </summary>
        public void UpdateValue(string value)
        {
            if (isEditing) {
                if (RegistrySerializer.IncreaseConfig (value, originalValue)) {
                    return;
                }
            }
            originalValue = value;
            StringValue = value;
        }

        public override bool BecomeFirstResponder()
        {
            // Takes a snapshot of the text at focus gain, which the commit checks use as their
            // reference.
            isEditing = true;
            originalValue = StringValue;
            FocusChanged (true);
            return base.BecomeFirstResponder ();
        }

        public override void DidEndEditing(Foundation.NSNotification notification)
        {
            try {
                // isEditing is cleared before the events are raised, and base handling runs before
                // the commit check.
                isEditing = false;
                FocusChanged (false);
                base.DidEndEditing (notification);
                if (ToolbarDictionary.IncreaseConfig (originalValue, StringValue)) {
                    ValueCommitted (StringValue);
                }
            } catch (Exception ex) {
                ProcessSite.Instance.IncreaseConfig (ex);
            }
        }

        public override bool PerformKeyEquivalent(NSEvent theEvent)
        {
            // Arrow steps are sent only while editing and when there is a subscriber. The base
            // call still runs, and its result is returned unchanged.
            if (isEditing && ArrowKeyStep != null) {
                switch (theEvent.KeyCode) {
                // Key code 126 steps by +1 and 125 steps by -1. Other key codes send nothing.
                case 126:
                    ArrowKeyStep (1);
                    break;
                case 125:
                    ArrowKeyStep (-1);
                    break;
                }
            }
            return base.PerformKeyEquivalent (theEvent);
        }
    }

    public sealed class PackageHelper : NSView
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private PcitureOptions textField;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private NSStepper stepper;

        public PackageHelper ()
        {
        }

        /// <summary>
        /// Always returns true, so frames are measured from the top-left corner. The try block
        /// cannot change the result.
        /// </summary>
        public override bool IsFlipped {
            get {
                bool result = default(bool);
                try {
                    result = true;
                } catch (Exception ex) {
                    ProcessSite.Instance.IncreaseConfig (ex);
                }
                return result;
            }
        }

        public PcitureOptions TextField {
            get {
                return textField;
            }
            set {
                textField = value;
            }
        }

        public NSStepper Stepper {
            get {
                return stepper;
            }
            set {
                stepper = value;
            }
        }

        public override void Layout ()
        {
            try {
                // The text field starts at the origin and fills the full height. Its width comes
                // from the frame width and WindowLayout.IncreaseConfig(15).
                TextField.Frame = new CGRect (WindowLayout.IncreaseConfig (0), WindowLayout.IncreaseConfig (0), DialogEditor.IncreaseConfig (Frame.Width, WindowLayout.IncreaseConfig (15)), Frame.Height);
                // The stepper's x comes from the frame width and WindowLayout.IncreaseConfig(13),
                // its width is that same 13-based value, and it fills the full height.
                Stepper.Frame = new CGRect (DialogEditor.IncreaseConfig (Frame.Width, WindowLayout.IncreaseConfig (13)), WindowLayout.IncreaseConfig (0), WindowLayout.IncreaseConfig (13), Frame.Height);
            } catch (Exception ex) {
                ProcessSite.Instance.IncreaseConfig (ex);
            }
        }
    }
}

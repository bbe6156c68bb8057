/*
 * Intercepts editing commands from a text field. A command whose selector name matches a resolved
 * name is redirected to another resolved selector on the field editor.
 */
using System;
using AppKit;
using Foundation;
using ObjCRuntime;

namespace IxdaRex
{
    public sealed class ConfigLayout : NSTextFieldDelegate
    {
        /// Does the command by selector.
        public override bool DoCommandBySelector(NSControl control, NSTextView textView, Selector commandSelector)
        {
            try
            {
                if (RegistrySerializer.IncreaseConfig(commandSelector.Name, BuilderResolver.IncreaseConfig(3876)))
                {
                    var result = textView.PerformSelector(new Selector(BuilderResolver.IncreaseConfig(24466)), this);

                    return true;
                }

                // Returning false lets the text view apply its default handling for the command.
                return false;
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }

            return false;
        }
    }
}

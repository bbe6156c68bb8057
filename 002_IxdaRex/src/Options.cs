/*
 * Declares five one-field static holders: a LayoutInfo, a dictionary from int keys to ActionInfo,
 * a single ActionInfo, an AppKit NSTableHeaderView and a System.Uri.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;
using IxdaRex.Mac;
using Seldevel.Model;
using Seldevel.Settings;
using Seldevel.Utils;
namespace IxdaRex
{
    internal sealed class OptionsContext
    {
        internal static Seldevel.Settings.LayoutInfo managerMap;
    }
    internal sealed class OptionsConverter
    {
        /// <summary>
        /// Keys are unique: Add with an existing int throws ArgumentException, while the indexer
        /// replaces the stored ActionInfo.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<int, ActionInfo> managerMap;
    }
    internal sealed class OptionsHelper
    {
        internal static ActionInfo managerMap;
    }
    internal sealed class OptionsQueue
    {
        internal static AppKit.NSTableHeaderView managerMap;
    }
    internal sealed class OptionsToken
    {
        internal static System.Uri managerMap;
    }
}

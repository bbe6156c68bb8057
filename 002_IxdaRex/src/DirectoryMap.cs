/*
 * Declares three one-field static holders, for DeviceLayout, IFormatProvider and IHostEvents, and
 * four void callbacks over an interval change, a summary ID with a new name, a session Guid, and
 * collector status.
 */
using System;
using Seldevel.Controller;
namespace IxdaRex
{
    internal sealed class DirectoryManager
    {
        internal static DeviceLayout managerMap;
    }
    internal sealed class DirectoryResolver
    {
        internal static IFormatProvider managerMap;
    }
    internal sealed class DirectorySettings
    {
        internal static IHostEvents managerMap;
    }
    public delegate void DirectoryTree(ITraceIntervalChangedArgs interval);
    public delegate void DiskList(string summaryUniqueID, string newName);
    public delegate void DockingPaneCollection(Guid sessionID);
    public delegate void DockingPaneManager(ICollectorStatusEventArgs args);
}

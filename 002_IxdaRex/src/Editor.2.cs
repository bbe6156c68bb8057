/*
 * Declares four one-field static holders, for IHost, ExceptionLogState, PaneConverter and
 * ActionInvoker, a void callback receiving a Mono.Unix UnixSignal, and the EditorProvider
 * contract, which produces a byte array, accepts one back and exposes a read-only EncryptionKey
 * string. The aliases give this file short names for host lists and dictionaries, collector lists
 * and a host predicate.
 */
using System;
using System.Collections.Generic;
using HostCollection = System.Collections.Generic.List<Seldevel.Model.IHost>;
using HostOfInt16 = System.Collections.Generic.Dictionary<short, Seldevel.Model.IHost>;
using NSArrayOfISummary = System.Collections.Generic.Dictionary<System.Reflection.MemberInfo, Seldevel.Model.ISummary[]>;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Alerts;
using TCollector = System.Collections.Generic.List<Seldevel.Controller.ICollector>;
using ImageCheckout = System.Func<Seldevel.Model.IHost, bool>;
namespace IxdaRex
{
    internal sealed class EditorList
    {
        internal static IHost managerMap;
    }
    public delegate void EditorManager(Mono.Unix.UnixSignal signal);
    public interface EditorProvider
    {
        byte[] IncreaseConfig();

        void RebuildControl(byte[] data);

        string EncryptionKey {
            get;
        }
    }
    internal sealed class EditorResolver
    {
        internal static Seldevel.ExceptionManagement.ExceptionLogState managerMap;
    }
    internal sealed class EditorTable
    {
        internal static PaneConverter managerMap;
    }
    internal sealed class EditorType
    {
        internal static ActionInvoker managerMap;
    }
}

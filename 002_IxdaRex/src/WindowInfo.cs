/*
 * Groups three native pointers and three typed values, all set by one constructor.
 */
using System;

namespace IxdaRex
{
public struct WindowInfo
{
    public IntPtr Registry;
    public NetworkDictionary CommandIn;
    public BookmarkLoader CommandOut;
    public DeploymentSet TransactionUserData;
    public IntPtr TransactionData;
    public IntPtr ReasonBit;
        public WindowInfo(IntPtr registry, NetworkDictionary commandIn, BookmarkLoader commandOut, DeploymentSet transactionUserData, IntPtr transactionData, IntPtr reasonBit)
    {
            Registry = registry;
            CommandIn = commandIn;
            CommandOut = commandOut;
            TransactionUserData = transactionUserData;
            TransactionData = transactionData;
            ReasonBit = reasonBit;
    }
    /// <summary>
    /// True only when CommandIn equals NetworkDictionary.outputDisposed.
    /// </summary>
    public bool IsUserEvent => CommandIn == NetworkDictionary.outputDisposed;
}
}

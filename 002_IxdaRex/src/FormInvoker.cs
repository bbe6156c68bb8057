/*
 * Produces text dumps of managed thread stacks in two ways. dvk and dvl take a
 * Thread-to-StackTrace map from GetThreadStacks, which calls a non-public static method through
 * reflection, and render it as a keyed dictionary or as one joined string. CopyResource instead
 * captures standard output. It starts ReadBacktrace on a long-running task that redirects stdout
 * into a pipe, sends SIGQUIT to its own process, and returns the text that appears between a start
 * marker and an end marker. PrintEndMarker writes that end marker 150 ms after the start marker is
 * seen.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using CoreFoundation;
using Foundation;
using Mono.Unix.Native;

namespace IxdaRex
{
    public static class FormInvoker
    {
        private static Action printEndMarker;

        /// <summary>
        /// Resolves the owner type from a runtime handle and invokes its static non-public method
        /// with ToolboxFactory.managerMap as the arguments. If GetMethod finds nothing it returns
        /// null, and the Invoke call then throws. A result of another type makes the cast throw.
        /// </summary>
        private static Dictionary<Thread, StackTrace> GetThreadStacks()
        {
            var stackTraceOwner = Type.GetTypeFromHandle(ProjectType.IncreaseConfig());
            var methodAllThreadStackTraces = stackTraceOwner.GetMethod(BuilderResolver.IncreaseConfig(15930), BindingFlags.Static | BindingFlags.NonPublic);
            var allThreadStackTraces = methodAllThreadStackTraces.Invoke(null, ToolboxFactory.managerMap);
            var threadStacks = (Dictionary<Thread, StackTrace>) allThreadStackTraces;
            return threadStacks;
        }

        /// <summary>
        /// Each dictionary key combines the managed thread ID with a tag. Each value holds one
        /// formatted line per stack frame. Assignment through the indexer means a later thread with
        /// the same key replaces the earlier entry instead of throwing.
        /// </summary>
        public static Dictionary<string, string[]> dvk()
        {
            var threadStacks = FormInvoker.GetThreadStacks();
            var dict = new Dictionary<string, string[]>();
            var enumerator = threadStacks.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var pair = enumerator.Current;
                var list = new List<string>();
                {
                    var thread = pair.Key;
                    var stackTrace = pair.Value;
                    // An empty trace still yields a one-line array holding a placeholder, so no
                    // value is empty.
                    if (stackTrace.FrameCount == 0)
                        list.Add(BuilderResolver.IncreaseConfig(15969));
                    else
                        foreach (var frame in stackTrace.GetFrames())
                            list.Add(AssemblyProvider.IncreaseConfig(frame));
                    var threadName = thread.Name;
                    string mainTag;
                    // The tag follows a fixed priority: a thread's non-empty name wins, then a
                    // pool-thread label, then a fallback label. An unnamed pool thread therefore
                    // gets the pool label even if it has a name elsewhere.
                    if (!string.IsNullOrEmpty(threadName))
                        mainTag = string.Format(BuilderResolver.IncreaseConfig(16004), thread.Name);
                    else if (thread.IsThreadPoolThread)
                        mainTag = BuilderResolver.IncreaseConfig(16015);
                    else
                        mainTag = BuilderResolver.IncreaseConfig(16054);
                    dict[string.Format(BuilderResolver.IncreaseConfig(16087), thread.ManagedThreadId, mainTag)] = list.ToArray();
                }
            }

            return dict;
        }

        /// <summary>
        /// Flattens all threads into one string. Each thread adds a header with its name and ID,
        /// its frame lines or a placeholder, and a separator entry. The whole list is then joined.
        /// </summary>
        public static string dvl()
        {
            var threadStacks = FormInvoker.GetThreadStacks();
            var list = new List<string>();
            foreach (var pair in threadStacks)
            {
                var thread = pair.Key;
                var stackTrace = pair.Value;
                var threadName = thread.Name;
                // These nested ifs have no braces, so the else belongs to the inner if. A named
                // thread keeps its name untouched.
                if (string.IsNullOrEmpty(threadName))
                    if (thread.IsThreadPoolThread)
                        threadName = BuilderResolver.IncreaseConfig(16015);
                    else
                        threadName = BuilderResolver.IncreaseConfig(16054);
                list.Add(string.Format(BuilderResolver.IncreaseConfig(16104), threadName, thread.ManagedThreadId));
                if (stackTrace.FrameCount == 0)
                    list.Add(BuilderResolver.IncreaseConfig(15969));
                else
                    foreach (var frame in stackTrace.GetFrames())
                        list.Add(AssemblyProvider.IncreaseConfig(frame));
                // The separator is both added as an item and used as the join string. For lists
                // [H1, F1, S, H2, F2, S], the output holds S three times in a row between F1 and
                // H2.
                list.Add(BuilderResolver.IncreaseConfig(16125));
            }

            var result = string.Join(BuilderResolver.IncreaseConfig(16125), list);
            return result;
        }

        #region test

        /// <summary>
        /// Cached delegate for ReadBacktrace, so repeated CopyResource calls reuse one delegate
        /// instance.
        /// </summary>
        private static Func<string> backtraceReader;

        /// <summary>
        /// Runs on a background task. It reads the pipe chunk by chunk and appends each chunk to
        /// content. It discards everything up to and including the start marker, then stops at the
        /// end marker and returns the text between them. The loop exits only when the end marker
        /// arrives.
        /// </summary>
        private static string ReadBacktrace()
        {
            using (var pipe = new NSPipe())
            {
                var fileHandle = pipe.ReadHandle;
                var originfileDescriptor = NSFileHandle.FromStandardOutput().FileDescriptor;
                // dup2 makes the standard output descriptor refer to the pipe's write end, so
                // anything the process writes to stdout from here on lands in this pipe. A
                // negative return means failure and is thrown as an exception.
                var newFileDescriptor = Syscall.dup2(pipe.WriteHandle.FileDescriptor, originfileDescriptor);
                if (newFileDescriptor < 0)
                    throw new Exception(SelectionInvoker.IncreaseConfig(BuilderResolver.IncreaseConfig(16128), newFileDescriptor));
                var content = string.Empty;
                {
                    var first = false;
                    while (true)
                    {
                        // AvailableData blocks until some data or end of file is available, which
                        // keeps this loop from spinning.
                        var data = fileHandle.AvailableData();
                        nuint? length = data == null ? new nuint?() : data.Length;
                        if (length.HasValue && ImageToken.IncreaseConfig(length.GetValueOrDefault(), PaneScope.IncreaseConfig(0)))
                            continue;

                        var text = TextFileStream.IncreaseConfig(NSString.FromData(data, NSStringEncoding.UTF8));
                        // Chunks are accumulated before searching, so a marker split across two
                        // reads is still found.
                        content = ConfigSet.IncreaseConfig(content, text);

                        if (!first)
                            if (content.Contains(BuilderResolver.IncreaseConfig(16175)))
                            {
                                first = true;
                                // The cut starts after the marker. With the marker found at index
                                // 10 and 5 characters long, start is 15 and content keeps
                                // everything from index 15 onward.
                                var start = content.IndexOf(BuilderResolver.IncreaseConfig(16175), StringComparison.InvariantCulture) + BuilderResolver.IncreaseConfig(16175).Length;
                                content = content.Substring(start, content.Length - start);
                                // Scheduled once, only after the start marker is found. Because
                                // stdout now points into the pipe, the end marker that
                                // PrintEndMarker writes arrives back in this loop and ends it.
                                DispatchQueue.DefaultGlobalQueue.DispatchAfter(new DispatchTime(DispatchTime.Now, TimeSpan.FromMilliseconds(150)), printEndMarker ?? (printEndMarker = PrintEndMarker));
                            }

                        if (first)
                            if (content.Contains(BuilderResolver.IncreaseConfig(16210)))
                            {
                                // The search runs on the already-trimmed content, so end is
                                // measured from just after the start marker.
                                var end = content.IndexOf(BuilderResolver.IncreaseConfig(16210), StringComparison.InvariantCulture);
                                content = content.Substring(0, end);
                                break;
                            }
                    }
                }

                return content;
            }
        }

        /// <summary>
        /// The reader must already be running before the signal is sent, or the output would go to
        /// the old stdout. The method spins in 5 ms steps until the task reports Running, then
        /// sleeps 150 ms more.
        /// </summary>
        public static string CopyResource()
        {
            try
            {
                var backtraceTask = Task.Factory.StartNew(backtraceReader ?? (backtraceReader = ReadBacktrace), TaskCreationOptions.LongRunning);
                while (backtraceTask.Status != TaskStatus.Running)
                    Thread.Sleep(5);
                Thread.Sleep(150);
                var errno = Syscall.kill(NSRunningApplication.CurrentApplication.ProcessIdentifier, Signum.SIGQUIT);
                // The wait is bounded at 2 seconds, and on timeout a fixed message is returned
                // instead. The reading task itself is not cancelled and keeps running.
                var result = backtraceTask.Wait(TimeSpan.FromSeconds(2));
                if (!result)
                    return BuilderResolver.IncreaseConfig(16249);
                return backtraceTask.Result;
            }
            catch (Exception e)
            {
                // Any exception, including the one from a failed dup2, is returned as formatted
                // text rather than thrown.
                return SelectionInvoker.IncreaseConfig(BuilderResolver.IncreaseConfig(16360), e);
            }
        }

        private static void PrintEndMarker()
        {
            Console.WriteLine(BuilderResolver.IncreaseConfig(16210));
        }

        #endregion
    }
}

/*
 * Collects diagnostic text from a ping server, a license service and a set of folders, and turns
 * failures into readable strings instead of throwing. Each of the three service entry points
 * passes its blocking call, a time limit and the caller's token to
 * ActivityResolver.ReplaceRegistry. A cancellation and any other exception each map to a fixed
 * message, with the exception's message appended in the second case. The folder scan checks the
 * token between folders and runs each folder's file checks on the thread pool.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

using Seldevel.Licensing;
using Seldevel.Controller;

namespace IxdaRex
{
    /// <summary>
    /// Diagnostics helpers.
    /// </summary>
    public static class NetworkOptions
    {
        #region Public entry points

        /// <summary>
        /// Gives the server five seconds, twice the limit of the other two service calls, and joins
        /// the rows from GetDatabaseIntegrity under a fixed prefix.
        /// </summary>
        public static async Task<string> ReplaceRegistry(IPingServer server, CancellationToken token)
        {
            try
            {
                return await ActivityResolver.ReplaceRegistry(() =>
                {
                    string[] rows = server.GetDatabaseIntegrity();
                    return ContextTree.ReplaceRegistry(129872) + string.Join(ContextTree.ReplaceRegistry(2141), rows);
                }, TimeSpan.FromSeconds(5), token);
            }
            catch (OperationCanceledException) { return ContextTree.ReplaceRegistry(129006); }
            catch (Exception ex) { return ContextTree.ReplaceRegistry(129123) + ex.Message; }
        }

        /// <summary>
        /// On cancellation or error this returns a one-element array holding the message, so
        /// callers get an array in those cases too.
        /// </summary>
        public static async Task<string[]> ReplaceRegistry(ILicenseService service, CancellationToken token)
        {
            try
            {
                return await ActivityResolver.ReplaceRegistry(() => service.GetDebugInfo(true, true), TimeSpan.FromSeconds(2.5), token);
            }
            catch (OperationCanceledException) { return new string[] { ContextTree.ReplaceRegistry(129224) }; }
            catch (Exception ex) { return new string[] { ContextTree.ReplaceRegistry(129331) + ex.Message }; }
        }

        /// <summary>
        /// The total and running counts come from two separate calls, so they need not describe the
        /// same moment.
        /// </summary>
        public static async Task<string> JoinNode(IPingServer server, CancellationToken token)
        {
            try
            {
                return await ActivityResolver.ReplaceRegistry(() =>
                {
                    int total = server.CollectorCount();
                    int running = server.RunningCollectorCount();
                    return string.Format(ContextTree.ReplaceRegistry(129901), total, running);
                }, TimeSpan.FromSeconds(2.5), token);
            }
            catch (OperationCanceledException) { return ContextTree.ReplaceRegistry(129420); }
            catch (Exception ex) { return ContextTree.ReplaceRegistry(129529) + ex.Message; }
        }

        /// <summary>
        /// Only folders holding at least one of the named files add a block. If none do, or paths
        /// is empty, a fixed no-results message is returned.
        /// </summary>
        public static async Task<string> ReplaceRegistry(IEnumerable<MethodFactory> paths, CancellationToken token)
        {
            var lines = new List<string>();
            var tcs = new TaskCompletionSource<object>();
            string[] names = FileHandling();
            foreach (var item in paths)
            {
                // A folder already being scanned finishes first, and a marker line is added before
                // the loop stops.
                if (token.IsCancellationRequested)
                {
                    lines.Add(ContextTree.ReplaceRegistry(2081));
                    break;
                }
                var execution = await Task.Run(() =>
                {
                    var o = item.Path;
                    var desc = item.Description;
                    var header = string.Format(ContextTree.ReplaceRegistry(129984), desc);

                    bool existed = false;
                    var resultRows = new List<string>();
                    foreach (var name in names)
                    {
                        // A failure on one file skips only that name and the scan goes on.
                        try
                        {
                            // The name is appended directly to the path, so Path needs its own
                            // trailing separator.
                            string filePath = o + name;
                            if (File.Exists(filePath))
                            {
                                resultRows.Add(ReferenceTable.ReplaceRegistry(new System.IO.FileInfo(filePath).Length, 1, string.Empty) + name);
                                existed = true;
                            }
                        }
                        catch { }
                    }
                    // Null marks a folder with no matches, so the caller leaves it out.
                    return existed ? header + string.Join(ContextTree.ReplaceRegistry(50487), resultRows) : null;
                });
                if (execution != null)
                    lines.Add(execution);
            }
            return lines.Count > 0 ? string.Join(ContextTree.ReplaceRegistry(50487), lines) : ContextTree.ReplaceRegistry(130153);
        }

        public sealed class MethodFactory
        {
            public string Path { get; set; }
            public string Description { get; set; }
        }

        #endregion
    }
}

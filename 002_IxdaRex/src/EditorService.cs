/*
 * Persists reported exceptions to a JSON log file on a background task and packages log files into
 * a zip. Callers post bundles into a BufferBlock. A long-running loop drains them in batches,
 * locks the file exclusively, and merges each batch by stack trace hash before rewriting the file.
 * The zip method reads files under a shared lock, so the two sides contend only through
 * file-sharing modes, and OpenLogFile retries to absorb that. Dispose completes the block, and the
 * loop exits once the buffered items are handled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

using Newtonsoft.Json;

using Seldevel.ExceptionManagement;

namespace IxdaRex
{
    public sealed class EditorService : IDisposable
    {
        /// <summary>
        /// Both the writer loop and the zip method open this path, so a clash between them shows up
        /// as a sharing error that OpenLogFile retries.
        /// </summary>
        string m_logPath;

        BufferBlock<ExceptionBundle> m_exBlock = new BufferBlock<ExceptionBundle>();
        /// <summary>
        /// Nothing here sets this event, so each Wait acts as a plain 30 ms pause.
        /// </summary>
        Lazy<ManualResetEventSlim> m_mres = new Lazy<ManualResetEventSlim>(() => new ManualResetEventSlim());

        public EditorService(string logPath)
        {
            m_logPath = logPath;
            // Processing starts as soon as the object is constructed, and no reference to the task
            // is kept.
            var task = Task.Factory.StartNew(ThreadProc, TaskCreationOptions.LongRunning);
        }

        public void IncreaseConfig(ExceptionBundle data)
        {
            // After Dispose has completed the block, Post returns false and the bundle is dropped
            // without notice.
            bool posted = m_exBlock.Post(data);
        }

        /// <summary>
        /// Any failure outside the per-file handling, such as a null FilePath reaching GetFullPath,
        /// makes this return null instead of a Deployment.
        /// </summary>
        public Deployment IncreaseConfig(IEnumerable<GroupList> filesToInclude = null)
        {
            try {
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream()) {
                    var onComplete = new List<Action>();

                    // leaveOpen is true so that ms can still be read after the archive is
                    // disposed. The archive must be disposed before ToArray so that the zip
                    // directory is written.
                    using (var archive = new ZipArchive(ms, ZipArchiveMode.Create, true)) {
                        var includes = new List<GroupList>();
                        // Отправляем несколько файлов в архиве. 

                        if (filesToInclude != null) {
                            includes.AddRange(filesToInclude);
                        }

                        // Full paths are compared, so a caller entry naming the log under a
                        // different spelling prevents a second copy.
                        if (!includes.Any(x => Path.GetFullPath(x.FilePath) == Path.GetFullPath(m_logPath))) {
                            includes.Add(new GroupList(Path.GetFileName(m_logPath), m_logPath));
                        }

                        // Логи эксепшенов
                        foreach (var include in includes) {
                            try {
                                var entryName = include.FileName;
                                var filePath = include.FilePath;

                                // A file that is missing, or held by the writer for longer than
                                // the retry window, throws here. Only that entry is skipped.
                                using (var logFs = OpenLogFile(filePath)) {
                                    using (var logSr = new StreamReader(logFs, Encoding.UTF8)) {
                                        var data = logSr.ReadToEnd();
                                        var entry = archive.CreateEntry(entryName, CompressionLevel.Fastest);

                                        using (var stream = entry.Open()) {
                                            using (var sw = new StreamWriter(stream)) {
                                                sw.Write(data);
                                            }
                                        }
                                    }
                                }

                                // This is a raw string comparison, so only an include whose path
                                // text equals m_logPath schedules truncation.
                                if (filePath == m_logPath) {
                                    // Clearing is deferred to the Deployment, so the log is
                                    // emptied only when the caller runs the callbacks. It opens
                                    // with an exclusive lock, like the writer loop.
                                    onComplete.Add(() => {
                                        using (var fileStream = OpenLogFile(filePath, true)) {
                                            fileStream.SetLength(0L);
                                            fileStream.Flush();
                                        }
                                    });
                                }
                            } catch {
                            }
                        }
                    }

                    var zippedBundles = ms.ToArray();
                    return new Deployment(zippedBundles, onComplete);
                }
            } catch {
                return null;
            }
        }

        public void Dispose()
        {
            m_exBlock.Complete();
        }

        void ThreadProc()
        {
            // Нужно, чтобы поток закрылся при завершении работы приложения. 
            Thread.CurrentThread.Name = BuilderResolver.IncreaseConfig(85033);
            while (true) {

                // Blocks until an item arrives. It returns false only after Dispose, once the
                // buffer is empty, which ends the loop.
                if (!m_exBlock.OutputAvailableAsync().GetAwaiter().GetResult()) {
                    break;
                }

                try {
                    // OpenOrCreate means the first write creates the file. The exclusive lock
                    // holds through the read, the merge and the rewrite.
                    using (var logFs = OpenLogFile(m_logPath, true)) {
                        using (var logSr = new StreamReader(logFs, Encoding.UTF8)) {
                            var json = logSr.ReadToEnd();
                            var logState = ParseLogState(json);

                            IList<ExceptionBundle> exceptions;

                            // Drains everything buffered so far, so several posts cost one
                            // rewrite. If nothing is received, the file is closed unchanged.
                            if (!m_exBlock.IncreaseConfig(out exceptions)) {
                                continue;
                            }

                            MergeExceptions(logState, exceptions);

                            string newJsonState = JsonConvert.SerializeObject(logState, Formatting.Indented);

                            // Перезаписываем файл
                            logFs.SetLength(0);
                            logFs.Flush();
                            // Truncates and rewinds so the new JSON replaces the old content
                            // completely instead of being appended after it.
                            logFs.Position = 0;

                            using (var logSw = new StreamWriter(logFs, Encoding.UTF8)) {
                                logSw.Write(newJsonState);
                            }
                        }
                    }
                } catch (Exception ex) {
                    IList<ExceptionBundle> exceptions;
                    // After any failure, such as the lock timing out, the items buffered at that
                    // moment are discarded. Items already received in this pass are lost too.
                    bool samePositions = m_exBlock.IncreaseConfig(out exceptions);
                }
            }
        }

        /// <summary>
        /// Empty, whitespace-only or unparsable text gives a new empty state, so a damaged log file
        /// is replaced on the next write.
        /// </summary>
        ExceptionLogState ParseLogState(string rawJsonState)
        {
            var logState = default(ExceptionLogState);

            if (string.IsNullOrWhiteSpace(rawJsonState)) {
                logState = new ExceptionLogState();
            } else {
                try {
                    logState = JsonConvert.DeserializeObject<ExceptionLogState>(rawJsonState);
                } catch (Exception ex) {
                    logState = new ExceptionLogState();
                }
            }

            return logState;
        }

        /// <summary>
        /// For example, three bundles in one batch with the same hash leave one stored bundle, the
        /// last of the three, and one occurrence with three timestamps added.
        /// </summary>
        void MergeExceptions(ExceptionLogState logState, IList<ExceptionBundle> exceptions)
        {
            foreach (var ex in exceptions) {
                // Приходится таскаться со списками, потому что JsonSerializer десериализует readonly свойства.
                var occurence = logState.Occurrences.FirstOrDefault(x => x.ExceptionHash == ex.StackTraceHash);

                // Делаем запись вхождения
                if (occurence == null) {
                    occurence = new ExceptionOccurrence {
                        ExceptionHash = ex.StackTraceHash
                    };

                    logState.Occurrences.Add(occurence);
                }

                // Заменяем запись пойманного исключения
                logState.Bundles.RemoveAll(x => x.StackTraceHash == ex.StackTraceHash);
                logState.Bundles.Add(ex);

                occurence.OccurrenceTimestamps.Add(ex.DateTimeOccured);
            }
        }

        /// <summary>
        /// Retries roughly every 30 ms. Once 500 ms or more have passed since the first attempt, it
        /// throws the last error, which is about 17 tries if each wait runs its full time.
        /// </summary>
        System.IO.FileStream OpenLogFile(string path, bool lockForWrite = false)
        {
            var start = DateTime.UtcNow;
            Exception finalException = null;

            while (true) {
                try {
                    System.IO.FileStream fs;

                    if (lockForWrite) {
                        fs = File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                    } else {
                        // A read-only open with FileShare.Read fails while the writer holds
                        // FileShare.None, and the writer's open fails while a reader is open. This
                        // mutual exclusion is the reason for the retry loop.
                        fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                    }

                    return fs;
                } catch (Exception ex) {
                    finalException = ex;
                }

                // Ожидаем и пробуем снова открыть лог файл
                m_mres.Value.Wait(TimeSpan.FromMilliseconds(30.0));

                var elapsed = (DateTime.UtcNow - start);

                if (elapsed.TotalMilliseconds >= 500.0) {
                    throw finalException;
                }
            }
        }
    }

    static class PathInvoker
    {
        /// <summary>
        /// Takes only the items available right now, without waiting. The output is never null, and
        /// the method returns true only if at least one item was taken.
        /// </summary>
        public static bool IncreaseConfig<A>(this IReceivableSourceBlock<A> recvBlock, out IList<A> output)
        {
            IList<A> o = new List<A>();
            A i;

            while (recvBlock.TryReceive(out i)) {
                o.Add(i);
            }

            output = o;
            return o.Count > 0;
        }
    }
}

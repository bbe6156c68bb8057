/*
 * Handles an old database file in the app data directory that has not yet been moved aside. It
 * shows a critical alert with four choices and acts on the answer. Report, Learn More and a failed
 * move all lead back to the prompt through recursion. The method returns true only when the user
 * picks Continue. It returns false when there is no such file, after a successful move, or after
 * an exception, which is reported to ProcessSite.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using Seldevel.ExceptionManagement;

namespace IxdaRex
{
    public sealed class OutlineDesigner
    {
        /// <summary>
        /// Both paths are rebuilt from StubScope.AppDataDirectory on each access.
        /// </summary>
        private static string OldDatabasePath { get { return Path.Combine(StubScope.AppDataDirectory, BuilderResolver.IncreaseConfig(17384)); } }
        private static string MovedOldDatabasePath { get { return Path.Combine(StubScope.AppDataDirectory, BuilderResolver.IncreaseConfig(17407)); } }
        public static string managerMap;

        private enum OldDatabaseChoice {
            MoveDatabase,
            Continue,
            Report,
            LearnMore
        }

        public async static Task<bool> IncreaseConfig()
        {
            try {
                // The prompt appears only if the old file exists and the moved file does not;
                // otherwise the method returns false silently.
                if (File.Exists(OldDatabasePath) && !File.Exists(MovedOldDatabasePath)) {
                    var cancelSource = new CancellationTokenSource();

                    OldDatabaseChoice choice = await ViewService.IncreaseConfig<OldDatabaseChoice>(null, cancelSource, NSAlertStyle.Critical, ComponentEditor.AppDisplayName, BuilderResolver.IncreaseConfig(17446), new FormEditor<OldDatabaseChoice>[] { FormEditor<OldDatabaseChoice>.IncreaseConfig(BuilderResolver.IncreaseConfig(6541), OldDatabaseChoice.MoveDatabase), FormEditor<OldDatabaseChoice>.IncreaseConfig(BuilderResolver.IncreaseConfig(4138), OldDatabaseChoice.Continue), FormEditor<OldDatabaseChoice>.IncreaseConfig(BuilderResolver.IncreaseConfig(17946), OldDatabaseChoice.Report), FormEditor<OldDatabaseChoice>.IncreaseConfig(BuilderResolver.IncreaseConfig(17985), OldDatabaseChoice.LearnMore) });
                    switch (choice) {
                        case OldDatabaseChoice.MoveDatabase:
                            // A successful move ends with false, while a move that still fails
                            // after its retries shows the prompt again.
                            if (await MoveOldDatabase ())
                                return false;
                            else
                                return await IncreaseConfig();

                        case OldDatabaseChoice.Continue:
                            return true;

                        case OldDatabaseChoice.Report:
                            try {
                                await OptionsLoader.IncreaseConfig(null, ProcessSettings.IncreaseConfig(new ExceptionBundle(new IxdaRex.Mac.OldDatabaseSupportException().WithStack())));
                            }
                            catch (OperationCanceledException) {
                            }

                            // After a report, including a cancelled one, whose exception is
                            // swallowed, the user is asked again.
                            return await IncreaseConfig();

                        case OldDatabaseChoice.LearnMore:
                            {
                                // The next prompt is started before the URL is opened, and its
                                // answer becomes this call's result.
                                Task<bool> nextPrompt = IncreaseConfig();
                                NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(BuilderResolver.IncreaseConfig(18018)));
                                return await nextPrompt;
                            }
                    }
                } else
                    return false;
            }
            catch (Exception exception) {
                // Any exception, including one from a nested prompt, is reported and then leads to
                // false.
                ProcessSite.Instance.IncreaseConfig(exception);
            }

            return false;
        }

        async private static Task<bool> MoveOldDatabase()
        {
            // QueueTree.managerMap is the starting value, and each failed attempt replaces it with
            // its own exception.
            Exception failureException = QueueTree.managerMap;

            // Up to five attempts are made with a 200 ms wait after each failure, so about one
            // second in total. A source file that has vanished counts as success.
            for (int attempt = 0; attempt < 5; ++attempt) {
                try {
                    if (!File.Exists(OldDatabasePath))
                        return true;

                    File.Move(OldDatabasePath, MovedOldDatabasePath);
                    return true;
                }
                catch (Exception exception) {
                    failureException = exception;
                }

                await NodeType.IncreaseConfig(TimeSpan.FromMilliseconds(200));
            }

            try {
                // The last failure is wrapped as the inner exception and passed to
                // ProcessSite.dur, and errors from that report are ignored.
                await ProcessSite.dur(new Exception(BuilderResolver.IncreaseConfig(18069), failureException));
            } catch {
            }

            return false;
        }
    }
}

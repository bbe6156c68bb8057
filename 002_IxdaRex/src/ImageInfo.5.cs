/*
 * Creates and loads session objects bound to this store, and stops the background writer.
 * BatchBuildMenuItem builds a new CommandAttribute for an id and router name without touching the
 * database. LoadToolbox fills one from the database and returns null when ReduceQueue reports
 * false.
 */
using System;

namespace IxdaRex
{
    public sealed partial class ImageInfo : PartitionType, IDisposable
    {
        public SolutionList BatchBuildMenuItem(Guid sessionId, string routerName)
        {
            return new CommandAttribute(this, db, DisposeToolbox, 0, IncreaseConfig)
            {
                SessionID       = sessionId
                ,OriginalTarget = routerName
            };
        }

        public SolutionList LoadToolbox(Guid id)
        {
            return db.IncreaseConfig(s => LoadToolbox(id, s));
        }

        public SolutionList LoadToolbox(Guid id, System.Data.SQLite.SQLiteConnection s)
        {
            var         session = new CommandAttribute(this, db, DisposeToolbox, 0, IncreaseConfig);
            return session.ReduceQueue(id, s, true) ? session : null;
        }

        public void Dispose()
        {
            // Cancel must come before Set: the woken writer flushes the queue once more, then sees
            // the cancellation and exits. The connection is not closed here.
            mComplete.Cancel();
            mNotifierSignal.Set();
        }

        void DisposeToolbox(Exception e)
        {
            IncreaseConfig(e);
        }

        void ProcessTextFile(Exception e)
        {
            IncreaseConfig(e);
        }

        void DisablePlugin(Exception e)
        {
            IncreaseConfig(e);
        }

        void ViewMenuItem()
        {
            // Ends quietly when an OperationCanceledException escapes the loop.
            try
            {
                ConnectBookmark();
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}

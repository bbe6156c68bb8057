using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace IxdaRex
{
    /// <summary>
    /// The licence controller's scheduler (VectorEditor.Scheduler): runs each named action once at
    /// its local time; scheduling a name again replaces the pending action. Written from its callers
    /// (VectorEditor, PaneConverter), as no version of the tree kept it.
    /// </summary>
    public sealed class AssistantManager
    {
        /// <summary>
        /// A timer waits at most about 49 days, so a later action re-arms until its time comes.
        /// </summary>
        static readonly TimeSpan MaxWait = TimeSpan.FromDays(30);

        readonly Dictionary<string, ProjectSerializer> items = new Dictionary<string, ProjectSerializer>();

        /// <summary>
        /// Raised with what a scheduled action threw.
        /// </summary>
        public event Action<Exception> ErrorOccurred;

        public void IncreaseConfig(DateTime time, Action action, string name)
        {
            var item = new ProjectSerializer { Name = name, Time = time, Action = action };
            lock (items)
            {
                ProjectSerializer old;
                if (items.TryGetValue(name, out old))
                    old.Timer.Dispose();
                items[name] = item;
                item.Timer = new Timer(state => Run(item));
                Arm(item);
            }
        }

        /// <summary>
        /// The pending action of that name, or null.
        /// </summary>
        public ProjectSerializer IncreaseConfig(string name)
        {
            lock (items)
            {
                ProjectSerializer item;
                return items.TryGetValue(name, out item) ? item : null;
            }
        }

        /// <summary>
        /// Drops every pending action.
        /// </summary>
        public void RebuildControl()
        {
            lock (items)
            {
                foreach (var item in items.Values)
                    item.Timer.Dispose();
                items.Clear();
            }
        }

        /// <summary>
        /// The pending actions' names and times, for debug information.
        /// </summary>
        public string dzm()
        {
            lock (items)
                return string.Join(", ", items.Values.Select(item => item.Name + " " + item.Time.ToString("o")));
        }

        void Arm(ProjectSerializer item)
        {
            var wait = item.Time - DateTime.Now;
            item.Timer.Change(wait < TimeSpan.Zero ? TimeSpan.Zero : (wait > MaxWait ? MaxWait : wait), Timeout.InfiniteTimeSpan);
        }

        void Run(ProjectSerializer item)
        {
            lock (items)
            {
                ProjectSerializer current;
                if (!items.TryGetValue(item.Name, out current) || current != item)
                    return;
                if (DateTime.Now < item.Time)
                {
                    Arm(item);
                    return;
                }
                items.Remove(item.Name);
                item.Timer.Dispose();
            }
            try
            {
                item.Action();
            }
            catch (Exception ex)
            {
                ErrorOccurred?.Invoke(ex);
            }
        }
    }

    /// <summary>
    /// One pending action of AssistantManager.
    /// </summary>
    public sealed class ProjectSerializer
    {
        internal string Name;
        internal DateTime Time;
        internal Action Action;
        internal Timer Timer;
    }
}

/*
 * Uploads queued files one at a time on a single background task. EnqueueAsync records each item
 * in a list, which Items returns as a snapshot, raises ItemAdded and hands the item to a blocking
 * queue. Run takes items from that queue in order and calls Upload on each, passing the shared
 * cancellation token. Each ScheduledItem picks the first plugin that accepts its file and keeps a
 * QdbCluster open while that plugin runs. The item is also the callback object the plugin uses to
 * get series writers and to report progress and warnings. Dispose cancels the token and waits for
 * the task to end.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Quavozo.Uploader.Core
{
    /// <summary>
    /// An item starts as Queued, the default value, because Status is never set at construction. It
    /// can go straight to Failed, without passing through Running, when no plugin accepts the file
    /// or when opening the file source throws.
    /// </summary>
    public enum ScheduledItemStatus
    {
        Queued,
        Running,
        Done,
        Failed,
    }

    public class Warning
    {
        public Warning(int line, string message)
        {
            Line = line;
            Message = message;
        }

        public int Line { get; }

        public string Message { get; }
    }

    /// <summary>
    /// A file waiting for, or going through, its upload.
    /// </summary>
    public interface IScheduledItem
    {
        string FilePath { get; }

        /// <summary>
        /// From 0 to 1.
        /// </summary>
        double Progress { get; }

        /// <summary>
        /// Points uploaded per second.
        /// </summary>
        double Frequency { get; }

        ScheduledItemStatus Status { get; }

        string StatusMessage { get; }

        /// <summary>
        /// Raised on the thread that enqueued the item.
        /// </summary>
        event Action<Warning> WarningAdded;
    }

    /// <summary>
    /// Uploads the enqueued files in the background, one after another, each through the first
    /// plugin that can upload it.
    /// </summary>
    public class Scheduler : IDisposable
    {
        private const string QdbUri = "qdb://127.0.0.1:2836";

        private readonly PluginRegistry _plugins;
        /// <summary>
        /// The queue is unbounded, so Add never blocks the caller.
        /// </summary>
        private readonly BlockingCollection<ScheduledItem> _queue = new BlockingCollection<ScheduledItem>();
        /// <summary>
        /// This list keeps every item ever enqueued, including finished and failed ones. Access to
        /// it is guarded by locking the list itself.
        /// </summary>
        private readonly List<IScheduledItem> _items = new List<IScheduledItem>();
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        private readonly Task _worker;

        public Scheduler(PluginRegistry plugins)
        {
            _plugins = plugins;
            // The worker starts here, so anything enqueued after construction is picked up at
            // once. LongRunning asks the task scheduler for a dedicated thread instead of a pool
            // thread.
            _worker = Task.Factory.StartNew(Run, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// May be raised off the UI thread.
        /// </summary>
        public event Action<IScheduledItem> ItemAdded;

        public IEnumerable<IScheduledItem> Items
        {
            get
            {
                // The list is copied under the lock, so callers can enumerate the copy while other
                // threads keep adding items.
                lock (_items) return _items.ToList();
            }
        }

        /// <summary>
        /// Completes once the file is queued, not when it is uploaded.
        /// </summary>
        public Task EnqueueAsync(string filePath)
        {
            // Warnings are sent back to the SynchronizationContext captured here, which belongs to
            // the thread calling EnqueueAsync. On a thread without a context this is null, and
            // warnings are then raised on the worker thread.
            var item = new ScheduledItem(filePath, SynchronizationContext.Current);
            lock (_items) _items.Add(item);
            // ItemAdded is raised before the item reaches the queue, so handlers always see it in
            // the Queued state.
            ItemAdded?.Invoke(item);
            _queue.Add(item);
            return Task.FromResult(0);
        }

        public void Dispose()
        {
            // Cancelling ends the consuming loop and also reaches the plugin through its token.
            // Wait blocks until the current upload returns. Items still in the queue stay Queued
            // and are never uploaded.
            _cancel.Cancel();
            _worker.Wait();
        }

        private void Run()
        {
            try
            {
                // This loop blocks while the queue is empty. Once the token is cancelled it throws
                // OperationCanceledException, which the catch below absorbs.
                foreach (var item in _queue.GetConsumingEnumerable(_cancel.Token))
                {
                    item.Upload(_plugins, _cancel.Token);
                }
            }
            catch (OperationCanceledException)
            {
                // Disposed
            }
        }

        private class ScheduledItem : IScheduledItem, IUploader
        {
            private readonly SynchronizationContext _context;
            private readonly Stopwatch _stopwatch = new Stopwatch();
            private QdbCluster _cluster;
            private long _points;

            public ScheduledItem(string filePath, SynchronizationContext context)
            {
                FilePath = filePath;
                _context = context;
            }

            public string FilePath { get; }
            public double Progress { get; private set; }
            /// <summary>
            /// Frequency is computed from the points counted so far. For example, 5000 points after
            /// 2 seconds gives 2500. Before the stopwatch starts, this is 0 / 0, which gives NaN.
            /// </summary>
            public double Frequency => _points / _stopwatch.Elapsed.TotalSeconds;
            public ScheduledItemStatus Status { get; private set; }
            public string StatusMessage { get; private set; }
            public event Action<Warning> WarningAdded;

            public void Upload(IEnumerable<IPlugin> plugins, CancellationToken ct)
            {
                try
                {
                    var source = new FileSource(FilePath);
                    // Plugins are tried in the order the registry enumerates them, and the first
                    // one whose CanUpload returns true is used.
                    var plugin = plugins.FirstOrDefault(x => x.CanUpload(source));
                    if (plugin == null)
                    {
                        Fail("No plugin can upload this file");
                        return;
                    }

                    StatusMessage = plugin.Name;
                    Status = ScheduledItemStatus.Running;
                    _stopwatch.Start();
                    // _cluster is assigned here so that TimeSeries, called back from inside
                    // plugin.Upload, can reach it. It is null before this point.
                    using (_cluster = new QdbCluster(QdbUri))
                    {
                        plugin.Upload(source, this, ct);
                    }
                    _stopwatch.Stop();
                    // If cancellation arrives while the plugin runs and the plugin returns
                    // normally, this throws. The catch below then marks the item Failed with the
                    // cancellation message.
                    ct.ThrowIfCancellationRequested();
                    // Progress is set to 1 whatever the plugin last reported.
                    Progress = 1;
                    Status = ScheduledItemStatus.Done;
                }
                catch (Exception e)
                {
                    // Any exception, whether from the file source, the plugin or the cluster,
                    // marks the item Failed and keeps only the exception's message.
                    Fail(e.Message);
                }
            }

            private void Fail(string message)
            {
                _stopwatch.Stop();
                StatusMessage = message;
                Status = ScheduledItemStatus.Failed;
            }

            public SeriesUploader TimeSeries(string name) =>
                new SeriesUploader(_cluster.TimeSeries(name), () => Interlocked.Increment(ref _points));

            public void ReportWarning(int line, string message)
            {
                var warning = new Warning(line, message);
                // Without a context, the event runs synchronously on the worker thread. With one,
                // Post queues it to run on that context later.
                if (_context == null)
                    WarningAdded?.Invoke(warning);
                else
                    _context.Post(x => WarningAdded?.Invoke(warning), null);
            }

            /// <summary>
            /// The plugin reports a percentage, for example 42, which is stored as a fraction:
            /// 0.42.
            /// </summary>
            public void ReportProgress(double percent) => Progress = percent / 100;
        }
    }
}

/*
 * Connects the configuration window to one TimeSeriesObject. It loads the table's stored
 * configuration, and each effective change of layout, sampling, selected interval or series calls
 * Restart, which starts the table with a fresh configuration built from the current state. Queries
 * go through one qdb cluster and a TimeSeriesPool. A QdbException from a lookup, or a failure the
 * table reports, is stored in Error. Values live in ObservableObject so that listeners see every
 * change, and Dispose unhooks the table event and closes the cluster.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Quavozo.Data;
using Quavozo.Data.Sampling;
using Quavozo.Data.TimeSeries;
using Quavozo.Excel.Mvvm;
using Quavozo.TimeSeries;

namespace Quavozo.Excel.TimeSeries
{
    /// <summary>
    /// The configuration of one table as the window edits it: each change restarts the table. An
    /// error from qdb is kept in Error, not thrown.
    /// </summary>
    public class Model : ObservableObject, IDisposable
    {
        private readonly TimeSeriesObject _table;
        private readonly QdbCluster _qdb = new QdbCluster("qdb://127.0.0.1:2836");
        private readonly TimeSeriesPool _pool;
        private readonly List<string> _series;
        private IReadOnlyList<string> _columns;
        /// <summary>
        /// Set while SetSelection raises its notifications, so that SetInterval ignores the views
        /// echoing those values back.
        /// </summary>
        private bool _settingInterval;

        public Model(TimeSeriesObject table)
        {
            _table = table;
            _pool = new TimeSeriesPool(_qdb);
            _table.DownloadFailed += OnDownloadFailed;

            var config = table.Configuration;
            _series = config.Series.ToList();
            _columns = config.Columns;
            // Writes through SetProperty rather than the public setters, so loading the stored
            // values does not restart the table.
            SetProperty(config.Layout, nameof(Layout));
            SetProperty(config.Sampling, nameof(Sampling));
            if (config.Begin.HasValue && config.End.HasValue)
                SelectedInterval = new QdbTimeInterval(config.Begin.Value, config.End.Value);
            SearchResults = new string[0];
            // Runs through CallQdb, so a qdb failure while opening is kept in Error and the
            // constructor still completes.
            CallQdb(UpdateAvailableInterval);
        }

        public IReadOnlyList<string> SearchResults
        {
            get => GetProperty<IReadOnlyList<string>>();
            private set => SetProperty(value);
        }

        /// <summary>
        /// From the start of the day of the selected series' first point to the start of the day
        /// after their last one.
        /// </summary>
        public QdbTimeInterval AvailableInterval
        {
            get => GetProperty<QdbTimeInterval>();
            private set => SetProperty(value);
        }

        public QdbTimeInterval SelectedInterval
        {
            get => GetProperty<QdbTimeInterval>();
            private set => SetProperty(value);
        }

        public string IntervalPreset
        {
            get => GetProperty<string>();
            private set => SetProperty(value);
        }

        public Layout Layout
        {
            get => GetProperty<Layout>();
            set
            {
                // Restarts only when the value actually changed.
                if (SetProperty(value)) Restart();
            }
        }

        public ISamplingStrategy Sampling
        {
            get => GetProperty<ISamplingStrategy>();
            set
            {
                if (SetProperty(value)) Restart();
            }
        }

        public Exception Error
        {
            get => GetProperty<Exception>();
            private set => SetProperty(value);
        }

        /// <summary>
        /// The stored series whose alias starts with the term; none for an empty term.
        /// </summary>
        public async Task FindSeries(string term)
        {
            // A null or empty term clears the results without querying qdb.
            if (string.IsNullOrEmpty(term))
            {
                SearchResults = new string[0];
                return;
            }

            try
            {
                // The prefix lookup runs on a pool thread. Only QdbException is caught; any other
                // exception surfaces through the returned task.
                SearchResults = await Task.Run(() => _qdb.PrefixGet(term).ToList());
            }
            catch (QdbException e)
            {
                Error = e;
            }
        }

        public void SelectSeries(string name) => CallQdb(() =>
        {
            // If reading the columns throws a QdbException, CallQdb catches it before _series or
            // _columns change.
            var columns = _pool.GetOrCreate(name).Columns;
            _series.Add(name);
            // Union keeps the existing order and appends only new names: [a, b] with [b, c] gives
            // [a, b, c].
            _columns = _columns.Union(columns).ToList();
            UpdateAvailableInterval();
            Restart();
        });

        /// <summary>
        /// The preset trims the available interval, for example 1W on a range ending at day D
        /// selects D minus 7 days to D, or the whole range if it is shorter. With no available
        /// interval, the selection is cleared.
        /// </summary>
        public void ApplyIntervalPreset(string name) =>
            SetSelection(AvailableInterval == null ? null : Data.IntervalPreset.Get(name).Apply(AvailableInterval).Interval, name);

        public void SetInterval(DateTime? begin, DateTime? end)
        {
            // The views write back the interval that the model notifies, one date at a time.
            if (_settingInterval) return;

            // A missing date clears the selection, and the preset name is cleared because the
            // dates were chosen directly.
            SetSelection(begin.HasValue && end.HasValue ? new QdbTimeInterval(begin.Value, end.Value) : null, null);
        }

        public void Dispose()
        {
            _table.DownloadFailed -= OnDownloadFailed;
            _qdb.Dispose();
        }

        private void SetSelection(QdbTimeInterval interval, string preset)
        {
            // The finally block resets the flag even if a PropertyChanged handler throws.
            _settingInterval = true;
            try
            {
                IntervalPreset = preset;
                SelectedInterval = interval;
                // A sampling is chosen automatically only when none is set. It goes through
                // SetProperty so that the Sampling setter does not restart the table before the
                // single restart below.
                if (interval != null && Sampling == null)
                    SetProperty(Samplings.GetMostAppropriate(interval), nameof(Sampling));
            }
            finally
            {
                _settingInterval = false;
            }

            // The table restarts once after the flag clears, even when the selection did not
            // change.
            Restart();
        }

        private void UpdateAvailableInterval()
        {
            // Series with no points give a null span and are skipped.
            var spans = _series.Select(x => _pool.GetOrCreate(x).GetSpan()).Where(x => x != null).ToList();
            // Widens the span to whole days: 10:30 on day 1 through 15:00 on day 3 becomes day 1
            // 00:00 to day 4 00:00. A last point exactly at midnight still moves the end one day
            // later.
            AvailableInterval = spans.Any()
                ? new QdbTimeInterval(spans.Min(x => x.Begin).GetStartOfDay(), spans.Max(x => x.End).GetStartOfDay().AddDays(1))
                : null;
        }

        /// <summary>
        /// The series list is copied, so later SelectSeries calls do not alter a configuration
        /// already handed to the table.
        /// </summary>
        private void Restart() => _table.Start(new TimeSeriesConfiguration
        {
            Begin = SelectedInterval?.Begin,
            End = SelectedInterval?.End,
            Sampling = Sampling,
            Layout = Layout,
            Series = _series.ToList(),
            Columns = _columns,
        });

        private void OnDownloadFailed(object sender, Exception e) => Error = e;

        private void CallQdb(Action action)
        {
            try
            {
                action();
            }
            catch (QdbException e)
            {
                Error = e;
            }
        }
    }
}

/*
 * Binds an Excel table to a time-series query whose configuration is serialized into the table's
 * Summary text, which is also how IsTimeSeries recognizes such tables. Start saves the
 * configuration and, if it is incomplete, leaves an empty table with matching headers; otherwise
 * it launches a background worker that downloads the sampling intervals in batches of 40 from a
 * cluster on the local host. Each batch is laid out either as one row per time or as one row per
 * time and series; the first batch replaces the table contents and later ones append. Progress and
 * failures are raised as events on the worker thread, and Stop cancels and joins the worker.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Quavozo.Data;
using Quavozo.Data.Sampling;
using Quavozo.Data.TimeSeries;
using Quavozo.Excel.Common;
using Microsoft.Office.Interop.Excel;
using Quavozo.TimeSeries;

namespace Quavozo.Excel.TimeSeries
{
    public class TimeSeriesObject
    {
        /// <summary>
        /// Every table write goes through this wrapper; the worker passes its cancellation token
        /// into each write.
        /// </summary>
        private readonly ConcurrentListObject _listObject;
        /// <summary>
        /// Created by Start together with _thread; Stop cancels it but does not clear it.
        /// </summary>
        private CancellationTokenSource _cancel;
        /// <summary>
        /// Null means no download is running; Start and Stop both test it.
        /// </summary>
        private Thread _thread;

        /// <summary>
        /// Cumulative counts copied from the downloader after each batch and read by ReportProgress
        /// on the worker thread.
        /// </summary>
        private long _scannedPoints;
        private long _extractedPoints;
        /// <summary>
        /// Zero until the first batch is written; it decides between replacing the table and
        /// appending to it.
        /// </summary>
        private int _batchCount;

        public TimeSeriesObject(Worksheet sheet)
        {
            Configuration = new TimeSeriesConfiguration();

            // The Summary holds the serialized default configuration from the start, so
            // IsTimeSeries recognizes the new table later.
            _listObject = new ConcurrentListObject(sheet, new ListObjectNamer(sheet).FindNewName("Quavozo.TimeSeries"))
            {
                Summary    = Configuration.Serialize(),
                AutoFilter = false,
            };

            // Shutting down the add-in cancels any running download and waits for the worker to
            // end.
            Globals.ThisAddIn.Shutdown += (sender, args) => Stop();
        }

        public TimeSeriesObject(ListObject lo)
        {
            _listObject = new ConcurrentListObject(lo)
            {
                AutoFilter = false,
            };

            // Rebuilds the configuration from the text that Start or the other constructor stored
            // in the table's Summary.
            Configuration = TimeSeriesConfiguration.Deserialize(lo.Summary);

            Globals.ThisAddIn.Shutdown += (sender, args) => Stop();
        }

        public static bool IsTimeSeries(ListObject lo)
        {
            return lo != null && lo.Summary != null && lo.Summary.StartsWith(TimeSeriesConfiguration.Header);
        }

        public TimeSeriesConfiguration Configuration { get; private set; }
        public Range Range => _listObject.Range;
        
        public event EventHandler<TimeSeriesProgress> ProgressChanged;

        /// <summary>
        /// Raised on the worker thread when a download fails; the rows written so far stay.
        /// </summary>
        public event EventHandler<Exception> DownloadFailed;

        /// <summary>
        /// Builds the header row for a layout, for example series A, B with columns open, close
        /// gives Time, A.open, A.close, B.open, B.close, or Time, Series, open, close when there is
        /// one line per series.
        /// </summary>
        private static IReadOnlyList<string> GetColumns(TimeSeriesConfiguration config)
        {
            var result = new List<string>();

            // The first column holds the time of each row
            result.Add(config.Sampling?.ColumnName ?? "Time");

            switch (config.Layout)
            {
                case Layout.ColumnsForEachSeries:
                    // Series-major order, matching the loop order in AppendUnmodified.
                    result.AddRange(config.Series.SelectMany(
                        series => config.Columns,
                        (series, column) => series + "." + column
                    ));
                    break;
                case Layout.LinesForEachSeries:
                    result.Add("Series");
                    result.AddRange(config.Columns);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return result;
        }
        
        public void Start(TimeSeriesConfiguration config)
        {
            // Stop any ongoing queries
            if (_thread != null)
            {
                // Blocks until the previous worker has exited, so two workers never write to the
                // table at once.
                Stop();
            }

            // Save the configuration
            Configuration = config;

            // Set configuration
            _listObject.Summary = Configuration.Serialize();
            
            // If the config doesn't have enough data, clear the contents and return
            if (
                !config.Begin.HasValue
                ||
                !config.End.HasValue
                ||
                config.Sampling == null
                ||
                !config.Series.Any()
                ||
                !config.Columns.Any()
            )
            {
                // An incomplete configuration empties the table but keeps headers that match the
                // configuration.
                _listObject.Clear();

                _listObject.SetColumns(GetColumns(config));

                return;
            }

            // Reset the progress counter
            _scannedPoints = 0;
            // Reset before the worker starts, so the first batch replaces the table's old rows.
            _extractedPoints = 0;
            _batchCount = 0;

            // Start new thread for the download process
            _cancel = new CancellationTokenSource();

            // A background thread does not keep the process alive, and it runs in a
            // single-threaded apartment.
            _thread = new Thread(DownloadTask) { IsBackground = true };
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.Start();
        }

        public void Stop()
        {
            if (_thread == null) return;
            _cancel.Cancel();
            // Waits for the worker, which checks the token before each batch download and gets it
            // for each table write.
            _thread.Join();
            _thread = null;
        }

        /// <summary>
        /// Runs on the worker thread; any exception other than cancellation is raised as
        /// DownloadFailed, as one escaping the thread would end the host process.
        /// </summary>
        private void DownloadTask()
        {
            // The Value accesses hold because Start only launches the worker when both bounds are
            // set.
            var interval = new QdbTimeInterval(Configuration.Begin.Value, Configuration.End.Value);
            var sampling = Configuration.Sampling;
            
            try
            {
                // The connection always goes to the local host.
                using (var cluster = new QdbCluster("qdb://127.0.0.1:2836"))
                {
                    var downloader = new Downloader(cluster, Configuration.Series, Configuration.Columns);

                    var stopwatch = Stopwatch.StartNew();

                    // Groups the sampling intervals 40 at a time; each group is fetched with one
                    // Download call.
                    foreach (var batch in sampling.GetIntervals(interval).Batchify(40))
                    {
                        _cancel.Token.ThrowIfCancellationRequested();

                        var data = downloader.Download(batch);

                        switch (Configuration.Layout)
                        {
                            case Layout.ColumnsForEachSeries:
                                AppendUnmodified(data);
                                break;
                            case Layout.LinesForEachSeries:
                                AppendPivoted(data);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }

                        // The downloader's counts are running totals, so they are copied rather
                        // than added.
                        _extractedPoints = downloader.ExtractedPoints;
                        _scannedPoints = downloader.ScannedPoints;

                        // Percent of the whole interval covered so far, for example a batch ending
                        // 2.5 days into a 10-day interval gives 25.
                        ReportProgress((batch.Last().End - interval.Begin).Ticks * 100.0 / interval.Duration.Ticks,
                            stopwatch.Elapsed);

                        // Allow for the data structures to be picked up in the UI threads (all threads really)
                        Thread.Yield();
                    }

                    // Reported after the loop, so completion shows 100 even when the last batch's
                    // end falls short of the interval end.
                    ReportProgress(100, stopwatch.Elapsed);
                }
            }
            catch (OperationCanceledException)
            {
                // Fine
            }
            catch (Exception e)
            {
                // Handlers run on the worker thread; rows already written stay in the table.
                DownloadFailed?.Invoke(this, e);
            }
        }

        private void AppendUnmodified(TimeSeriesData data)
        {
            // One row per time; a time column followed by every series-column pair, for example 2
            // series by 3 columns gives 7 columns.
            var batch = new object[data.TimeCount, 1 + data.SeriesCount * data.ColumnCount];

            var row = 0;

            for (var timeIndex = 0; timeIndex < data.TimeCount; timeIndex++)
            {
                var col = 0;
                batch[row, col++] = data.GetTime(timeIndex);

                for (var seriesIndex = 0; seriesIndex < data.SeriesCount; seriesIndex++)
                {
                    for (var colIndex = 0; colIndex < data.ColumnCount; colIndex++)
                    {
                        batch[row, col++] = data[seriesIndex, colIndex, timeIndex];
                    }
                }

                row++;
            }

            // The first batch also rewrites the headers, which clears rows from any earlier query.
            if (_batchCount == 0)
            {
                _listObject.Replace(GetColumns(Configuration), batch, _cancel.Token);
            }
            else
            {
                _listObject.Append(batch, _cancel.Token);
            }

            _batchCount++;
        }
        private void AppendPivoted(TimeSeriesData data)
        {
            // One row per time and series, for example 5 times by 2 series gives 10 rows, each
            // with time, series name and the columns.
            var batch = new object[data.TimeCount * data.SeriesCount, 2 + data.ColumnCount];

            var row = 0;

            for (var timeIndex = 0; timeIndex < data.TimeCount; timeIndex++)
            {
                for (var seriesIndex = 0; seriesIndex < data.SeriesCount; seriesIndex++)
                {
                    var col = 0;
                    batch[row, col++] = data.GetTime(timeIndex);
                    // The name is taken from the configuration at the same index, so data series
                    // must come in configuration order.
                    batch[row, col++] = Configuration.Series[seriesIndex];

                    for (var columnIndex = 0; columnIndex < data.ColumnCount; columnIndex++)
                    {
                        batch[row, col++] = data[seriesIndex, columnIndex, timeIndex];
                    }

                    row++;
                }
            }

            if (_batchCount == 0)
            {
                _listObject.Replace(GetColumns(Configuration), batch, _cancel.Token);
            }
            else
            {
                _listObject.Append(batch, _cancel.Token);
            }

            _batchCount++;
        }

        /// <summary>
        /// Rates are averaged over the whole time since the download began, not over the last
        /// batch.
        /// </summary>
        private void ReportProgress(double percent, TimeSpan elapsed)
        {
            ProgressChanged?.Invoke(this, new TimeSeriesProgress()
            {
                TotalPointsExtracted = _extractedPoints,
                TotalPointsScanned = _scannedPoints,
                PointsScannedPerSecond = _scannedPoints / elapsed.TotalSeconds,
                PointsExtractedPerSecond = _extractedPoints / elapsed.TotalSeconds,
                ProgressPercent = percent,
            });
        }
    }
}

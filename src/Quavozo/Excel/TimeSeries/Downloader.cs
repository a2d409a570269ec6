/*
 * Fills a series-by-column-by-interval grid with averages. Download fetches each configured column
 * of each series once, over the span covering every interval, and then sorts those points into the
 * intervals and averages each interval's share. Series are obtained through a TimeSeriesPool built
 * on the given cluster. The counters accumulate across calls, and TimeSeriesData wraps the grid
 * together with each interval's begin time for indexed reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quavozo.Data.TimeSeries;
using Quavozo.TimeSeries;

namespace Quavozo.Excel.TimeSeries
{
    /// <summary>
    /// Reads the configured series over sampling intervals, keeping the average of each column's
    /// points in each interval.
    /// </summary>
    public class Downloader
    {
        private readonly TimeSeriesPool _pool;
        private readonly IReadOnlyList<string> _series;
        private readonly IReadOnlyList<string> _columns;

        public Downloader(QdbCluster cluster, IReadOnlyList<string> series, IReadOnlyList<string> columns)
        {
            _pool = new TimeSeriesPool(cluster);
            _series = series;
            _columns = columns;
        }

        public long ScannedPoints { get; private set; }
        public long ExtractedPoints { get; private set; }

        /// <summary>
        /// One time per interval, its begin; a column that a series lacks, or an interval with no
        /// point, stays empty.
        /// </summary>
        public TimeSeriesData Download(IReadOnlyList<QdbFilteredTimeInterval> intervals)
        {
            // Every cell starts null. The three indices follow the order of _series, _columns and
            // intervals.
            var values = new double?[_series.Count, _columns.Count, intervals.Count];
            // The list must hold at least one interval because intervals[0] is read. The fetched
            // span runs from the first interval's begin to the last interval's end.
            var whole = new QdbTimeInterval(intervals[0].Interval.Begin, intervals.Last().End);

            for (var seriesIndex = 0; seriesIndex < _series.Count; seriesIndex++)
            {
                var series = _pool.GetOrCreate(_series[seriesIndex]);
                var available = series.Columns;

                for (var columnIndex = 0; columnIndex < _columns.Count; columnIndex++)
                {
                    // When the series lacks this column, every cell for it stays null.
                    if (!available.Contains(_columns[columnIndex])) continue;

                    var points = series.GetPoints(_columns[columnIndex], whole);
                    // Counts every point fetched for the column, including points that fall in no
                    // interval.
                    ScannedPoints += points.Count;

                    for (var timeIndex = 0; timeIndex < intervals.Count; timeIndex++)
                    {
                        var interval = intervals[timeIndex].Interval;
                        // Bounds are half-open, so a point exactly at an interval's end goes to
                        // the next interval: with 00:00–01:00 and 01:00–02:00, a point at 01:00
                        // lands in the second. The whole point list is scanned again for each
                        // interval.
                        var inside = points.Where(x => x.Key >= interval.Begin && x.Key < interval.End).ToList();
                        if (inside.Count == 0) continue;

                        values[seriesIndex, columnIndex, timeIndex] = inside.Average(x => x.Value);
                        // Counts filled cells, not points: three points in one interval add 3 to
                        // ScannedPoints but 1 to ExtractedPoints.
                        ExtractedPoints++;
                    }
                }
            }

            // The times are the intervals' begins, in the given order.
            return new TimeSeriesData(intervals.Select(x => x.Interval.Begin).ToList(), values);
        }
    }

    /// <summary>
    /// Values by series, column and time.
    /// </summary>
    public class TimeSeriesData
    {
        private readonly IReadOnlyList<DateTime> _times;
        private readonly double?[,,] _values;

        public TimeSeriesData(IReadOnlyList<DateTime> times, double?[,,] values)
        {
            _times = times;
            _values = values;
        }

        public int TimeCount => _times.Count;
        public int SeriesCount => _values.GetLength(0);
        public int ColumnCount => _values.GetLength(1);

        public DateTime GetTime(int index) => _times[index];

        /// <summary>
        /// Index order is series, column, time; a null means that cell had no point.
        /// </summary>
        public double? this[int series, int column, int time] => _values[series, column, time];
    }
}

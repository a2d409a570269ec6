using System;
using System.Collections.Generic;
using System.Linq;
using Quavozo.TimeSeries;

namespace Quavozo.Data.TimeSeries
{
    /// <summary>
    /// One series stored in qdb, read on each call so it follows what is uploaded meanwhile.
    /// </summary>
    public class TimeSeries
    {
        private readonly QdbTimeSeries _series;

        public TimeSeries(QdbCluster qdb, string alias)
        {
            _series = qdb.TimeSeries(alias);
        }

        public IReadOnlyList<string> Columns => _series.Columns;

        /// <summary>
        /// From the first point to the last one, over all columns; null when there is none.
        /// </summary>
        public QdbTimeInterval GetSpan()
        {
            var all = new QdbTimeInterval(DateTime.MinValue, DateTime.MaxValue);
            var times = Columns.SelectMany(column => _series.Points(column, all)).Select(x => x.Key).ToList();
            return times.Any() ? new QdbTimeInterval(times.Min(), times.Max()) : null;
        }

        public IReadOnlyList<KeyValuePair<DateTime, double>> GetPoints(string column, QdbTimeInterval interval) =>
            _series.Points(column, interval);
    }
}

// Stand-in for the qdb client and its server: the series live in memory, and clusters opened
// with the same URI in one process share them. Only what the project calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Quavozo.TimeSeries;

namespace Quavozo
{
    /// <summary>
    /// Raised for a failed request, such as one for an alias that does not exist.
    /// </summary>
    public class QdbException : Exception
    {
        public QdbException(string message)
            : base(message)
        { }
    }

    /// <summary>
    /// A connection to the database at one URI.
    /// </summary>
    public class QdbCluster : IDisposable
    {
        private static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, QdbTimeSeries>> _stores =
            new ConcurrentDictionary<string, ConcurrentDictionary<string, QdbTimeSeries>>();

        private readonly ConcurrentDictionary<string, QdbTimeSeries> _store;

        public QdbCluster(string uri)
        {
            _store = _stores.GetOrAdd(uri, x => new ConcurrentDictionary<string, QdbTimeSeries>());
        }

        public QdbTimeSeries TimeSeries(string alias) => _store.GetOrAdd(alias, x => new QdbTimeSeries(x));

        /// <summary>
        /// The aliases of the existing series that start with the prefix, in order.
        /// </summary>
        public IEnumerable<string> PrefixGet(string prefix) =>
            _store.Values.Where(x => x.Exists && x.Alias.StartsWith(prefix, StringComparison.Ordinal))
                .Select(x => x.Alias).OrderBy(x => x, StringComparer.Ordinal).ToList();

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A time series with double columns, each holding one value per time.
    /// </summary>
    public class QdbTimeSeries
    {
        private Dictionary<string, SortedDictionary<DateTime, double>> _columns;

        internal QdbTimeSeries(string alias)
        {
            Alias = alias;
        }

        public string Alias { get; }

        internal bool Exists => _columns != null;

        /// <summary>
        /// Creates the series with these columns; on an existing series, adds the missing ones.
        /// </summary>
        public void Create(IEnumerable<string> doubleColumns)
        {
            lock (this)
            {
                _columns = _columns ?? new Dictionary<string, SortedDictionary<DateTime, double>>();
                foreach (var column in doubleColumns.Where(x => !_columns.ContainsKey(x)))
                    _columns.Add(column, new SortedDictionary<DateTime, double>());
            }
        }

        public IReadOnlyList<string> Columns
        {
            get
            {
                lock (this) return GetColumns().Keys.ToList();
            }
        }

        public void Insert(string column, DateTime time, double value)
        {
            lock (this) GetColumns()[column][time] = value;
        }

        /// <summary>
        /// The column's points in the interval, in time order.
        /// </summary>
        public IReadOnlyList<KeyValuePair<DateTime, double>> Points(string column, QdbTimeInterval interval)
        {
            lock (this)
            {
                SortedDictionary<DateTime, double> points;
                if (!GetColumns().TryGetValue(column, out points))
                    throw new QdbException($"Column not found: {Alias}.{column}");
                return points.Where(x => x.Key >= interval.Begin && x.Key < interval.End).ToList();
            }
        }

        private Dictionary<string, SortedDictionary<DateTime, double>> GetColumns()
        {
            if (_columns == null)
                throw new QdbException($"Alias not found: {Alias}");
            return _columns;
        }
    }
}

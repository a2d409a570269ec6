/*
 * Caches one TimeSeries per alias for a single cluster, creating each on its first request.
 */
using System.Collections.Concurrent;

namespace Quavozo.Data.TimeSeries
{
    public class TimeSeriesPool
    {
        private readonly QdbCluster _qdb;
        private ConcurrentDictionary<string, TimeSeries> _instances;

        public TimeSeriesPool(QdbCluster qdb)
        {
            _qdb = qdb;
            _instances = new ConcurrentDictionary<string, TimeSeries>();
        }

        public TimeSeries GetOrCreate(string alias)
        {
            // Under concurrent calls, the factory may run more than once, but only one instance is
            // stored, and every caller gets that one.
            return _instances.GetOrAdd(alias, x => new TimeSeries(_qdb, x));
        }
    }
}

using System;
using System.Linq;
using Quavozo.TimeSeries;

namespace Quavozo.Data
{
    /// <summary>
    /// The last period of a range, such as its last year; "All" keeps the whole range.
    /// </summary>
    public class IntervalPreset : IIntervalPreset
    {
        private readonly Func<DateTime, DateTime> _begin;

        private IntervalPreset(string name, Func<DateTime, DateTime> begin)
        {
            Name = name;
            _begin = begin;
        }

        public string Name { get; }

        public static readonly IntervalPreset[] All =
        {
            new IntervalPreset("All", end => DateTime.MinValue),
            new IntervalPreset("3Y", end => end.AddYears(-3)),
            new IntervalPreset("1Y", end => end.AddYears(-1)),
            new IntervalPreset("6M", end => end.AddMonths(-6)),
            new IntervalPreset("1M", end => end.AddMonths(-1)),
            new IntervalPreset("1W", end => end.AddDays(-7)),
            new IntervalPreset("1D", end => end.AddDays(-1)),
        };

        /// <summary>
        /// Returns null for an unknown name.
        /// </summary>
        public static IIntervalPreset Get(string name) => All.SingleOrDefault(x => x.Name == name);

        /// <summary>
        /// Keeps the range's end and begins the period earlier, but not before the range's begin.
        /// </summary>
        public QdbFilteredTimeInterval Apply(QdbFilteredTimeInterval range)
        {
            var end = range.Interval.End;
            var begin = _begin(end);
            return new QdbFilteredTimeInterval(begin > range.Interval.Begin ? begin : range.Interval.Begin, end);
        }
    }
}

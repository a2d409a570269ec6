// Stand-in for the qdb client's time intervals: only what the project calls.
using System;

namespace Quavozo.TimeSeries
{
    /// <summary>
    /// The times from Begin (included) to End (excluded).
    /// </summary>
    public class QdbTimeInterval
    {
        public QdbTimeInterval(DateTime begin, DateTime end)
        {
            Begin = begin;
            End = end;
        }

        public DateTime Begin { get; }
        public DateTime End { get; }
        public TimeSpan Duration => End - Begin;
    }

    /// <summary>
    /// An interval as the queries take it.
    /// </summary>
    public class QdbFilteredTimeInterval
    {
        public QdbFilteredTimeInterval(DateTime begin, DateTime end)
        {
            Interval = new QdbTimeInterval(begin, end);
        }

        public QdbTimeInterval Interval { get; }
        public DateTime End => Interval.End;

        public static implicit operator QdbFilteredTimeInterval(QdbTimeInterval interval) =>
            new QdbFilteredTimeInterval(interval.Begin, interval.End);
    }
}

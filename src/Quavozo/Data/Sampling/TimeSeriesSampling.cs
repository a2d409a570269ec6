/*
 * Splits a time interval into consecutive buckets of one minute, one hour, one weekday, one week
 * or one month, and picks a strategy for a given interval. Each strategy pairs GetIntervals, which
 * lazily yields the buckets, with GetSampleCount, a cheap estimate computed from the interval's
 * duration rather than by counting those buckets. Samplings lists the strategies from finest to
 * coarsest, and GetMostAppropriate takes the first one whose estimate is under 2048.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quavozo.TimeSeries;

namespace Quavozo.Data.Sampling
{
    /// <summary>
    /// Describes an algorithm to split a time series into a specified number of intervals. This is used when querying a
    /// big interval and one wishes to get an approximation quickly, specially visualization.
    /// </summary>
    public interface ISamplingStrategy
    {
        /// <summary>
        /// Lists all intervals to use to retreive a sampled representation of the given interval.
        /// </summary>
        IEnumerable<QdbFilteredTimeInterval> GetIntervals(QdbFilteredTimeInterval interval);

        /// <summary>
        /// How many samples would be extracted from the given interval.
        /// </summary>
        int GetSampleCount(QdbFilteredTimeInterval interval);

        /// <summary>
        /// A short unit label such as "Hour". Unlike ToString, it is not the key that Samplings.Get
        /// matches.
        /// </summary>
        string ColumnName { get; }
    }

    internal class EveryMinuteSampling : ISamplingStrategy
    {
        public IEnumerable<QdbFilteredTimeInterval> GetIntervals(QdbFilteredTimeInterval interval)
        {
            // Begin and End both pass through GetStartOfMinute, and a bucket is yielded for each
            // one-minute step while it stays below the adjusted End.
            var start = interval.Interval.Begin.GetStartOfMinute();
            var end = interval.Interval.End.GetStartOfMinute();
            for (var day = start; day < end; day = day.AddMinutes(1))
                yield return new QdbFilteredTimeInterval(day, day.AddMinutes(1));
        }

        public int GetSampleCount(QdbFilteredTimeInterval interval)
        {
            // Truncates toward zero: 2 minutes 50 seconds gives 2.
            return (int) interval.Interval.Duration.TotalMinutes;
        }

        public string ColumnName => "Minute";

        public override string ToString() => "Every minute";
    }

    internal class HourlySampling : ISamplingStrategy
    {
        public IEnumerable<QdbFilteredTimeInterval> GetIntervals(QdbFilteredTimeInterval interval)
        {
            var start = interval.Interval.Begin.GetStartOfHour();
            var end = interval.Interval.End.GetStartOfHour();
            for (var day = start; day < end; day = day.AddHours(1))
                yield return new QdbFilteredTimeInterval(day, day.AddHours(1));
        }

        public int GetSampleCount(QdbFilteredTimeInterval interval)
        {
            // Truncated like the other estimates: a 90-minute interval gives 1.
            return (int) interval.Interval.Duration.TotalHours;
        }

        public string ColumnName => "Hour";

        public override string ToString() => "Hourly";
    }

    internal class DailySampling : ISamplingStrategy
    {
        public IEnumerable<QdbFilteredTimeInterval> GetIntervals(QdbFilteredTimeInterval interval)
        {
            var start = interval.Interval.Begin.GetStartOfDay();
            var end = interval.Interval.End.GetStartOfDay();
            for (var day = start; day < end; day = day.AddDays(1))
            {
                // Only return week-days
                if (day.DayOfWeek != DayOfWeek.Saturday && day.DayOfWeek != DayOfWeek.Sunday)
                    yield return new QdbFilteredTimeInterval(day, day.AddDays(1));
            }
        }

        public int GetSampleCount(QdbFilteredTimeInterval interval)
        {
            // Scales days by 5/7 to match the weekday-only buckets: 14 days gives 10, and 3 days
            // gives 2 after truncation.
            return (int) (interval.Interval.Duration.TotalDays * 5/7);
        }
        public string ColumnName => "Day";

        public override string ToString() => "Daily";
    }

    internal class WeeklySampling : ISamplingStrategy
    {
        public IEnumerable<QdbFilteredTimeInterval> GetIntervals(QdbFilteredTimeInterval interval)
        {
            var start = interval.Interval.Begin.GetStartOfWeek();
            var end = interval.Interval.End.GetStartOfWeek();
            for (var day = start; day < end; day = day.AddDays(7))
                yield return new QdbFilteredTimeInterval(day, day.AddDays(7));
        }

        public int GetSampleCount(QdbFilteredTimeInterval interval)
        {
            // Counts whole weeks only: 30 days gives 4, and 6 days gives 0.
            return (int) (interval.Interval.Duration.TotalDays / 7);
        }

        public string ColumnName => "Week";

        public override string ToString() => "Weekly";
    }

    internal class MonthlySampling : ISamplingStrategy
    {
        public IEnumerable<QdbFilteredTimeInterval> GetIntervals(QdbFilteredTimeInterval interval)
        {
            var day = interval.Interval.Begin.GetStartOfMonth();
            // Unlike the other strategies, this loop compares with End itself, so a month that
            // starts before End is yielded whole even when End falls inside it.
            while (day < interval.Interval.End)
            {
                yield return new QdbFilteredTimeInterval(day, day.AddMonths(1));
                day = day.AddMonths(1);
            }
        }

        public int GetSampleCount(QdbFilteredTimeInterval interval)
        {
            // Uses the average year length: 365.25 days gives 12, and 100 days gives 3.
            return (int)(interval.Interval.Duration.TotalDays * 12 / 365.25);
        }

        public string ColumnName => "Month";

        public override string ToString() => "Monthly";
    }

    public static class Samplings
    {
        /// <summary>
        /// Order matters: finest first, which GetMostAppropriate relies on.
        /// </summary>
        public static readonly ISamplingStrategy[] All =
        {
            new EveryMinuteSampling(),
            new HourlySampling(),
            new DailySampling(),
            new WeeklySampling(),
            new MonthlySampling()
        };

        /// <summary>
        /// Matches the ToString text, such as "Weekly", and returns null for an unknown name.
        /// </summary>
        public static ISamplingStrategy Get(string name) => All.SingleOrDefault(x => x.ToString() == name);

        public static ISamplingStrategy GetMostAppropriate(QdbFilteredTimeInterval interval)
        {
            // Example: a 3-day interval estimates 4320 minutes, which is too many, then 72 hours,
            // so Hourly is chosen. Returns null when even the monthly estimate reaches 2048, about
            // 170 years.
            return All.FirstOrDefault(sampling => sampling.GetSampleCount(interval) < 2048);
        }
    }
}

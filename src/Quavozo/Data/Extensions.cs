using System;
using System.Collections.Generic;

namespace Quavozo.Data
{
    /// <summary>
    /// The starts of the periods that the samplings split intervals into.
    /// </summary>
    public static class DateTimeExtensions
    {
        public static DateTime GetStartOfMinute(this DateTime time) =>
            new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0, time.Kind);

        public static DateTime GetStartOfHour(this DateTime time) =>
            new DateTime(time.Year, time.Month, time.Day, time.Hour, 0, 0, time.Kind);

        public static DateTime GetStartOfDay(this DateTime time) => time.Date;

        /// <summary>
        /// A week starts on Monday.
        /// </summary>
        public static DateTime GetStartOfWeek(this DateTime time) =>
            time.Date.AddDays(-(((int) time.DayOfWeek + 6) % 7));

        public static DateTime GetStartOfMonth(this DateTime time) => new DateTime(time.Year, time.Month, 1, 0, 0, 0, time.Kind);
    }

    public static class EnumerableExtensions
    {
        /// <summary>
        /// The items in order, in groups of n; the last group may be shorter.
        /// </summary>
        public static IEnumerable<IReadOnlyList<T>> Batchify<T>(this IEnumerable<T> source, int n)
        {
            var batch = new List<T>(n);
            foreach (var item in source)
            {
                batch.Add(item);
                if (batch.Count < n) continue;
                yield return batch;
                batch = new List<T>(n);
            }

            if (batch.Count > 0)
                yield return batch;
        }
    }
}

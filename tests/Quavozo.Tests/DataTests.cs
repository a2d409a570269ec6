/*
 * Tests the data layer on in-memory input. The tests cover CSV format detection, reading time
 * series through a visitor that records each callback, splitting intervals by sampling, sharing
 * series through a pool over the in-memory qdb cluster, and interval presets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Quavozo.Data;
using Quavozo.Data.File;
using Quavozo.Data.Sampling;
using Quavozo.Data.TimeSeries;
using Quavozo.TimeSeries;
using Xunit;

namespace Quavozo.Tests
{
    public class DataTests
    {
        /// <summary>
        /// The sample has a quoted header and four one-minute rows. Time is given as HHMM digits,
        /// and the Close value is written with no leading zero.
        /// </summary>
        private const string Intraday = "\"Date\",\"Time\",\"Open\",\"High\",\"Low\",\"Close\",\"Volume\"\n" +
                                        "01/02/2015,0931,1.5,2,1.25,.75,300\n01/02/2015,0932,1.5,2,1.25,.75,300\n" +
                                        "01/02/2015,0933,1.5,2,1.25,.75,300\n01/02/2015,0934,1.5,2,1.25,.75,300\n";

        private static Stream ToStream(string text) => new MemoryStream(Encoding.UTF8.GetBytes(text));

        /// <summary>
        /// The recorder turns each visitor callback into one string, so a whole read can be
        /// compared as a single list. Values are printed in the invariant culture, so they read as
        /// 1.5 and not 1,5. Warnings keep only their line number.
        /// </summary>
        private class Recorder : ITimeSeriesReaderVisitor
        {
            public readonly List<string> Events = new List<string>();
            public void VisitComment(string comment) => Events.Add("comment " + comment);
            public void VisitHeader(IEnumerable<string> columns) => Events.Add("header " + string.Join(",", columns));
            public void VisitRow(DateTime time, IEnumerable<double> values) =>
                Events.Add($"row {time:yyyy-MM-dd HH:mm:ss} {string.Join(",", values.Select(x => x.ToString(System.Globalization.CultureInfo.InvariantCulture)))}");
            public void VisitWarning(int line, string message) => Events.Add($"warning {line}");
            public void ReportProgress(double percent) { }
        }

        [Fact]
        public void DetectsTheFormatOfAnIntradayFile()
        {
            var format = CsvAnalyzer.DetectFormat(ToStream(Intraday));

            Assert.Equal(',', format.Separator);
            Assert.Equal(0, format.CommentLines);
            Assert.Equal(new[] {"Date", "Time", "Open", "High", "Low", "Close", "Volume"}, format.Columns.Select(x => x.Name));
            // The first four formats come from the column values. "0931" reads as Integer, "1.5"
            // as Real and "2" as Integer.
            Assert.Equal(new[] {ValueFormat.Date, ValueFormat.Integer, ValueFormat.Real, ValueFormat.Integer},
                format.Columns.Take(4).Select(x => x.Format).ToArray());
        }

        [Fact]
        public void ReadsCommentsHeaderRowsAndWarnsOnABadRow()
        {
            var recorder = new Recorder();
            TimeSeriesReader.Read(ToStream("# exported\nts\tprice\tqty\n1420070400\t1.5\t3\n1420070460\t1.75\t4\n" +
                                           "1420070520\t2\t5\n1420070580\t2.25\t5\n1420070640\tx\t5\n1420070700\t2\n" +
                                           "1420070760\t2.5\t6\n"), recorder);

            Assert.Equal(new[]
            {
                "comment # exported", "header price,qty", "row 2015-01-01 00:00:00 1.5,3", "row 2015-01-01 00:01:00 1.75,4",
                "row 2015-01-01 00:02:00 2,5", "row 2015-01-01 00:03:00 2.25,5", "warning 7", "warning 8",
                "row 2015-01-01 00:06:00 2.5,6"
            }, recorder.Events);

            // Empty fields keep their place: the note column is text, a missing price is a bad row.
            recorder = new Recorder();
            TimeSeriesReader.Read(ToStream("ts,note,price\n1420070400,,1.5\n1420070460,,1.75\n1420070520,x,2\n1420070580,,\n"), recorder);

            Assert.Equal(new[]
            {
                "header price", "row 2015-01-01 00:00:00 1.5", "row 2015-01-01 00:01:00 1.75", "row 2015-01-01 00:02:00 2", "warning 5"
            }, recorder.Events);
        }

        [Fact]
        public void RefusesFilesItCannotRead()
        {
            // Six one-letter lines give no format to detect.
            Assert.Throws<CsvFormatException>(() => CsvAnalyzer.DetectFormat(ToStream("a\nb\nc\nd\ne\nf\n")));
            // The Intraday sample without its header line gives this specific message.
            var exception = Assert.Throws<CsvFormatException>(() => CsvAnalyzer.DetectFormat(ToStream(Intraday.Substring(Intraday.IndexOf('\n') + 1))));
            Assert.Equal("Failed to detect header row", exception.Message);
            // A first column holding 1.5 is not read as a time, so reading fails.
            Assert.Throws<NotSupportedException>(() => TimeSeriesReader.Read(
                ToStream("x,y\n1.5,2\n1.5,2\n1.5,2\n1.5,2\n"), new Recorder()));
        }

        [Fact]
        public void SplitsIntervalsAndPicksTheFittingSampling()
        {
            // From Saturday 2015-01-03 to Saturday 2015-01-17.
            var interval = new QdbFilteredTimeInterval(new DateTime(2015, 1, 3, 12, 0, 0), new DateTime(2015, 1, 17));

            Assert.Equal(new[] {5, 6, 7, 8, 9, 12, 13, 14, 15, 16},
                Samplings.Get("Daily").GetIntervals(interval).Select(x => x.Interval.Begin.Day));
            Assert.Equal(new[] {new DateTime(2014, 12, 29), new DateTime(2015, 1, 5)},
                Samplings.Get("Weekly").GetIntervals(interval).Select(x => x.Interval.Begin));
            // A two-week interval is expected to pick Hourly, while 45 years picks Monthly.
            Assert.Equal("Hourly", Samplings.GetMostAppropriate(interval).ToString());
            Assert.Equal("Monthly", Samplings.GetMostAppropriate(new QdbTimeInterval(new DateTime(1970, 1, 1), new DateTime(2015, 1, 1))).ToString());
        }

        [Fact]
        public void PoolSharesOneSeriesPerAlias()
        {
            // This URI is used by this test alone. The stub shares stores by URI, so no other
            // test's series appear here.
            var cluster = new QdbCluster("qdb://pool.test");
            var stored = cluster.TimeSeries("pool.a");
            stored.Create(new[] {"Close"});
            stored.Insert("Close", new DateTime(2015, 1, 2, 10, 0, 0), 2);
            // The points are inserted out of time order, and the span below still runs from 9:00
            // to 10:00.
            stored.Insert("Close", new DateTime(2015, 1, 2, 9, 0, 0), 1);
            var pool = new TimeSeriesPool(cluster);

            var series = pool.GetOrCreate("pool.a");

            Assert.Same(series, pool.GetOrCreate("pool.a"));
            Assert.NotSame(series, pool.GetOrCreate("pool.b"));
            Assert.Equal(new[] {"Close"}, series.Columns);
            Assert.Equal(new DateTime(2015, 1, 2, 9, 0, 0), series.GetSpan().Begin);
            Assert.Equal(new DateTime(2015, 1, 2, 10, 0, 0), series.GetSpan().End);
            // The interval end is excluded, so the 10:00 point is left out and only 1.0 remains.
            Assert.Equal(new[] {1.0}, series.GetPoints("Close", new QdbTimeInterval(new DateTime(2015, 1, 2), new DateTime(2015, 1, 2, 10, 0, 0))).Select(x => x.Value));
            // GetOrCreate accepts an alias that was never created. The failure comes only when
            // Columns is read, with a message naming the alias.
            Assert.Contains("pool.b", Assert.Throws<QdbException>(() => pool.GetOrCreate("pool.b").Columns).Message);
        }

        [Fact]
        public void PresetsTakeTheLastPeriodOfTheRange()
        {
            var range = new QdbFilteredTimeInterval(new DateTime(2013, 6, 1), new DateTime(2015, 3, 31));

            // The range runs from 2013-06-01 to 2015-03-31, less than three years, so "All" and
            // "3Y" both start at its beginning. One month back from March 31 gives February 28,
            // and one week back gives March 24. "2Y" is not a preset, so Get returns null.
            Assert.Equal(range.Interval.Begin, IntervalPreset.Get("All").Apply(range).Interval.Begin);
            Assert.Equal(range.Interval.Begin, IntervalPreset.Get("3Y").Apply(range).Interval.Begin);
            Assert.Equal(new DateTime(2015, 2, 28), IntervalPreset.Get("1M").Apply(range).Interval.Begin);
            Assert.Equal(new DateTime(2015, 3, 24), IntervalPreset.Get("1W").Apply(range).Interval.Begin);
            Assert.Equal(range.Interval.End, IntervalPreset.Get("1D").Apply(range).End);
            Assert.Null(IntervalPreset.Get("2Y"));
        }
    }
}

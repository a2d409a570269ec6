/*
 * Tests the time-series table of the Excel add-in against the in-memory Excel and qdb stubs. The
 * helpers start Excel with the add-in, store two sample series, and wait until a table reports 100
 * percent progress. The tests check both table layouts, the headers left by an incomplete
 * configuration, the naming of a second table, and reading a configuration back from an existing
 * table.
 */
using System;
using System.Linq;
using System.Threading;
using Microsoft.Office.Interop.Excel;
using Quavozo.Data.Sampling;
using Quavozo.Excel.TimeSeries;
using Xunit;

namespace Quavozo.Tests
{
    public class ExcelTests
    {
        private static readonly DateTime Day = new DateTime(2015, 1, 5);

        /// <summary>
        /// Excel with one sheet whose active cell is B2, and the add-in started in it.
        /// </summary>
        internal static Worksheet StartExcel()
        {
            var application = new Application();
            var sheet = new Worksheet(new Workbook(application));
            application.ActiveSheet = sheet;
            // Tables are placed at the active cell, B2, which is why later tests look up the table
            // through B2 and B3.
            application.ActiveCell = sheet.Cells[2, 2];
            new ThisAddIn().OnStartup(application);
            return sheet;
        }

        /// <summary>
        /// Two points an hour over three days in xl.a.Close: h and h + 1 at the hour h; xl.b holds their opposites.
        /// </summary>
        internal static void StoreSeries(string prefix)
        {
            // The stub shares series between every cluster opened at this URI within the process.
            var cluster = new QdbCluster("qdb://127.0.0.1:2836");
            foreach (var name in new[] {"a", "b"})
            {
                var series = cluster.TimeSeries(prefix + name);
                series.Create(new[] {"Close"});
                for (var hour = 0; hour < 72; hour++)
                {
                    var sign = name == "a" ? 1 : -1;
                    series.Insert("Close", Day.AddHours(hour).AddMinutes(10), sign * hour);
                    // Each hour holds the values h and h + 1, so an hourly average is h + 0.5. For
                    // example, hour 71 gives 71.5 for series a and -71.5 for series b.
                    series.Insert("Close", Day.AddHours(hour).AddMinutes(40), sign * (hour + 1));
                }
            }
        }

        /// <summary>
        /// Starts the table and waits for its download to end.
        /// </summary>
        internal static object[,] WaitForTable(TimeSeriesObject table, Action start)
        {
            using (var done = new ManualResetEventSlim())
            {
                // The handler is attached before start runs, so a quick finish cannot be missed.
                // The test fails if 100 percent is not reached within 10 seconds.
                EventHandler<TimeSeriesProgress> onProgress = (sender, progress) =>
                {
                    if (progress.ProgressPercent == 100) done.Set();
                };
                table.ProgressChanged += onProgress;
                start();
                Assert.True(done.Wait(10000));
                table.Stop();
                table.ProgressChanged -= onProgress;
            }
            return (object[,]) table.Range.Value2;
        }

        [Fact]
        public void FillsTheTableInBothLayouts()
        {
            StoreSeries("xl.fill.");
            var table = new TimeSeriesObject(StartExcel());
            var config = new TimeSeriesConfiguration
            {
                Begin = Day, End = Day.AddDays(3), Sampling = Samplings.Get("Hourly"),
                Series = new[] {"xl.fill.a", "xl.fill.b"}, Columns = new[] {"Close", "Open"},
            };

            var values = WaitForTable(table, () => table.Start(config));

            Assert.Equal(new object[] {"Hour", "xl.fill.a.Close", "xl.fill.a.Open", "xl.fill.b.Close", "xl.fill.b.Open"}, Row(values, 1));
            // 73 rows = one header row + 72 hourly rows.
            Assert.Equal(73, values.GetLength(0));
            // No Open column was stored, so its cells stay null.
            Assert.Equal(new object[] {Day.AddHours(71), 71.5, null, -71.5, null}, Row(values, 73));

            config.Layout = Layout.LinesForEachSeries;
            values = WaitForTable(table, () => table.Start(config));

            Assert.Equal(new object[] {"Hour", "Series", "Close", "Open"}, Row(values, 1));
            // 145 rows = one header row + 72 hours × 2 series.
            Assert.Equal(145, values.GetLength(0));
            // Hour 0 holds the values 0 and 1, which average to 0.5.
            Assert.Equal(new object[] {Day, "xl.fill.a", 0.5, null}, Row(values, 2));
            Assert.Equal(new object[] {Day.AddHours(71), "xl.fill.b", -71.5, null}, Row(values, 145));
        }

        [Fact]
        public void AnIncompleteConfigurationLeavesTheHeaders()
        {
            var table = new TimeSeriesObject(StartExcel());

            // With no Begin, End or Sampling given, only the headers are written. The first header
            // here reads "Time", where the hourly table above reads "Hour".
            table.Start(new TimeSeriesConfiguration {Series = new[] {"xl.none"}, Columns = new[] {"Close"}});

            var values = (object[,]) table.Range.Value2;
            Assert.Equal(new object[] {"Time", "xl.none.Close"}, Row(values, 1));
            // Skip(2) passes over the two header cells. Every other cell must be empty.
            Assert.All(values.Cast<object>().Skip(2), Assert.Null);
        }

        [Fact]
        public void ASecondTableGetsAnotherNameAndStyle()
        {
            var sheet = StartExcel();
            new TimeSeriesObject(sheet);
            // The second table is anchored at J2, clear of the first.
            sheet.Application.ActiveCell = sheet.Cells[2, 10];
            new TimeSeriesObject(sheet);

            var tables = sheet.ListObjects.ToList();
            Assert.Equal(new[] {"Quavozo.TimeSeries", "Quavozo.TimeSeries2"}, tables.Select(x => x.Name));
            Assert.NotEqual(((TableStyle) tables[0].TableStyle).Name, ((TableStyle) tables[1].TableStyle).Name);
        }

        [Fact]
        public void ATableIsRecognisedAndReopened()
        {
            var sheet = StartExcel();
            var first = new TimeSeriesObject(sheet);
            first.Start(new TimeSeriesConfiguration
            {
                Begin = Day, Sampling = Samplings.Get("Every minute"), Layout = Layout.LinesForEachSeries,
                Series = new[] {"xl.a", "xl.b"}, Columns = new[] {"Close"},
            });
            // A plain table at T20 checks that IsTimeSeries rejects tables the add-in did not
            // create.
            var other = sheet.ListObjects.Add(sheet.Cells[20, 20]);

            Assert.True(TimeSeriesObject.IsTimeSeries(sheet.Cells[3, 2].ListObject));
            Assert.False(TimeSeriesObject.IsTimeSeries(other));
            // The configuration is read back from the table found at B2. End was never set, so it
            // stays null.
            var config = new TimeSeriesObject(sheet.Cells[2, 2].ListObject).Configuration;
            Assert.Equal(Day, config.Begin);
            Assert.Null(config.End);
            Assert.Equal("Every minute", config.Sampling.ToString());
            Assert.Equal(Layout.LinesForEachSeries, config.Layout);
            Assert.Equal(new[] {"xl.a", "xl.b"}, config.Series);
            Assert.Equal(new[] {"Close"}, config.Columns);
        }

        /// <summary>
        /// The row number is 1-based, matching the array that Value2 returns.
        /// </summary>
        internal static object[] Row(object[,] values, int row) =>
            Enumerable.Range(1, values.GetLength(1)).Select(column => values[row, column]).ToArray();
    }
}

/*
 * Exercises Model against a TimeSeriesObject bound to a started Excel instance: finding stored
 * series by alias prefix, filling the sheet from selected series and an interval, and reporting
 * failures through the Model's Error property. Each test stores its series under its own prefix,
 * so the prefix search sees only the two series it stored. The fill test copies how a view writes
 * dates back, so interval changes flow through PropertyChanged the same way they would with a view
 * attached.
 */
using System;
using System.Threading;
using Quavozo.Data.Sampling;
using Quavozo.Excel.TimeSeries;
using Xunit;

namespace Quavozo.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// The expectations below take Day as the first stored time; the available interval ends
        /// three days later.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2015, 1, 5);

        [Fact]
        public void FindsStoredSeriesByTheStartOfTheirAlias()
        {
            ExcelTests.StoreSeries("model.find.");
            var model = new Model(new TimeSeriesObject(ExcelTests.StartExcel()));

            model.FindSeries("model.find.").Wait();
            Assert.Equal(new[] {"model.find.a", "model.find.b"}, model.SearchResults);

            model.FindSeries("").Wait();
            Assert.Empty(model.SearchResults);
        }

        [Fact]
        public void FillsTheTableFromSeriesAndInterval()
        {
            ExcelTests.StoreSeries("model.fill.");
            var table = new TimeSeriesObject(ExcelTests.StartExcel());
            var model = new Model(table);
            // As IntervalMediator does: each date written back calls SetInterval with the other
            // date as the view still has it.
            DateTime? begin = null, end = null;
            model.PropertyChanged += (sender, e) =>
            {
                // Each guard compares with the date last written back, so SetInterval runs only
                // when the selected interval really moved; begin or end is assigned before the
                // call, so the PropertyChanged raised inside it finds them equal and does not
                // repeat it.
                if (begin != model.SelectedInterval?.Begin) model.SetInterval(begin = model.SelectedInterval?.Begin, end);
                if (end != model.SelectedInterval?.End) model.SetInterval(begin, end = model.SelectedInterval?.End);
            };

            model.SelectSeries("model.fill.a");
            model.SelectSeries("model.fill.b");

            // Row 1 is the header: the time column, then each selected series' Close column in the
            // order selected.
            Assert.Equal(new object[] {"Time", "model.fill.a.Close", "model.fill.b.Close"}, ExcelTests.Row((object[,]) table.Range.Value2, 1));
            Assert.Equal(Day.AddDays(3), model.AvailableInterval.End);

            var values = ExcelTests.WaitForTable(table, () => model.ApplyIntervalPreset("1W"));

            // On three days of data the 1W preset selects the whole available range, Day to Day
            // plus three days, sampled hourly.
            Assert.Equal("1W", model.IntervalPreset);
            Assert.Equal(Day, model.SelectedInterval.Begin);
            Assert.Equal(Day.AddDays(3), model.SelectedInterval.End);
            Assert.Equal("Hourly", model.Sampling.ToString());
            // 73 rows are the header plus 72 hourly rows over the three days.
            Assert.Equal(73, values.GetLength(0));
            Assert.Equal(new object[] {Day, 0.5, -0.5}, ExcelTests.Row(values, 2));

            values = ExcelTests.WaitForTable(table, () => model.SetInterval(Day.AddDays(1), Day.AddDays(2)));

            // Setting the interval by hand clears the preset.
            Assert.Null(model.IntervalPreset);
            Assert.Equal(25, values.GetLength(0));
            // 25 rows are the header plus 24 hours; the first value is 24 above the one at Day, 24
            // hourly steps later.
            Assert.Equal(new object[] {Day.AddDays(1), 24.5, -24.5}, ExcelTests.Row(values, 2));
        }

        [Fact]
        public void QdbErrorsEndInTheModelsError()
        {
            var table = new TimeSeriesObject(ExcelTests.StartExcel());
            var model = new Model(table);
            string changed = null;
            model.PropertyChanged += (sender, e) => changed = e.PropertyName;

            // A series that is not stored does not throw here; the failure shows up as a change of
            // the Error property.
            model.SelectSeries("model.missing");

            Assert.Equal("Error", changed);
            Assert.Contains("model.missing", model.Error.Message);

            // A download that fails on its thread ends there too, and the host goes on.
            using (var failed = new ManualResetEventSlim())
            {
                model.PropertyChanged += (sender, e) => failed.Set();
                // This starts a download on the table directly, past the Model, so the failure
                // arises on the download's thread.
                table.Start(new TimeSeriesConfiguration
                {
                    Begin = Day, End = Day.AddDays(1), Sampling = Samplings.Get("Hourly"), Series = new[] {"model.gone"}, Columns = new[] {"Close"},
                });
                // Any property change sets the event; ten seconds bound the wait.
                Assert.True(failed.Wait(10000));
            }
            Assert.Contains("model.gone", model.Error.Message);
        }
    }
}

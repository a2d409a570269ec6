using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Quavozo.TimeSeries;
using Quavozo.Uploader.Core;
using Quavozo.Uploader.Plugins.IntradayMarketData;
using Xunit;

namespace Quavozo.Tests
{
    public class UploaderTests
    {
        /// <summary>
        /// The Plugin accepts exactly these quoted column names; a lowercase copy is refused.
        /// </summary>
        private const string Header = "\"Date\",\"Time\",\"Open\",\"High\",\"Low\",\"Close\",\"Volume\"\n";

        private static string WriteFile(string content)
        {
            var path = Path.Combine(Path.GetTempPath(), "intraday" + Guid.NewGuid().ToString("N") + ".csv");
            File.WriteAllText(path, content);
            return path;
        }

        private static IScheduledItem Upload(string path, List<Warning> warnings = null)
        {
            // Without a context, warnings are raised on the upload thread before the item is done.
            SynchronizationContext.SetSynchronizationContext(null);
            using (var scheduler = new Scheduler(new PluginRegistry {new Plugin()}))
            {
                if (warnings != null)
                    scheduler.ItemAdded += x => x.WarningAdded += warnings.Add;
                scheduler.EnqueueAsync(path).Wait();
                var item = scheduler.Items.Single();
                // Stops at the first status at or past Done in enum order, or after 500 waits of
                // 10 ms, about five seconds; the item is returned whatever its status is then.
                for (var i = 0; i < 500 && item.Status < ScheduledItemStatus.Done; i++)
                    Thread.Sleep(10);
                return item;
            }
        }

        [Fact]
        public void UploadsAnIntradayFileToASeriesNamedAfterIt()
        {
            // Times are written as four digits, hours then minutes, so 0931 becomes 9:31; a close
            // of .75 reads as 0.75.
            var path = WriteFile(Header + "01/02/2015,0931,1.5,2,1.25,.75,300\n01/02/2015,1002,1.6,2.5,1.5,1,310\n");

            var item = Upload(path);

            Assert.Equal(ScheduledItemStatus.Done, item.Status);
            // A finished item reports progress 1.
            Assert.Equal(1, item.Progress);
            var series = new QdbCluster("qdb://127.0.0.1:2836").TimeSeries(Path.GetFileNameWithoutExtension(path));
            Assert.Equal(new[] {"Open", "High", "Low", "Close", "Volume"}, series.Columns);
            var all = new QdbTimeInterval(DateTime.MinValue, DateTime.MaxValue);
            Assert.Equal(new[] {new DateTime(2015, 1, 2, 9, 31, 0), new DateTime(2015, 1, 2, 10, 2, 0)}, series.Points("Open", all).Select(x => x.Key));
            Assert.Equal(new[] {0.75, 1}, series.Points("Close", all).Select(x => x.Value));
            Assert.Equal(new[] {300.0, 310}, series.Points("Volume", all).Select(x => x.Value));
        }

        [Fact]
        public void WarnsOnABadLineAndUploadsTheRest()
        {
            var path = WriteFile(Header + "01/02/2015,0931,1.5,2,1.25,.75,300\n01/02/2015,9:32,1.5,2,1.25,.75\n01/02/2015,0933,1.5,2,1.25,.75,300\n");
            var warnings = new List<Warning>();

            var item = Upload(path, warnings);

            Assert.Equal(ScheduledItemStatus.Done, item.Status);
            Assert.Equal(2, warnings.Single().Line);
            var series = new QdbCluster("qdb://127.0.0.1:2836").TimeSeries(Path.GetFileNameWithoutExtension(path));
            // Both good rows are uploaded despite the bad one between them.
            Assert.Equal(2, series.Points("Open", new QdbTimeInterval(DateTime.MinValue, DateTime.MaxValue)).Count);
        }

        [Fact]
        public void AFileThatNoPluginTakesFails()
        {
            // With no header any plugin accepts, the item fails with a message rather than
            // throwing.
            var item = Upload(WriteFile("Date,Price\n01/02/2015,1.5\n"));

            Assert.Equal(ScheduledItemStatus.Failed, item.Status);
            Assert.Equal("No plugin can upload this file", item.StatusMessage);
        }

        [Fact]
        public void PluginRefusesAnotherHeader()
        {
            Assert.True(new Plugin().CanUpload(new FileSource(WriteFile(Header))));
            Assert.False(new Plugin().CanUpload(new FileSource(WriteFile(Header.ToLowerInvariant()))));
        }
    }
}

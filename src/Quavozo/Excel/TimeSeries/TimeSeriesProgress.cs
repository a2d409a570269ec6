/*
 * Snapshot passed with ProgressChanged: cumulative point counts, average rates per second and the
 * percentage of the interval done.
 */
namespace Quavozo.Excel.TimeSeries
{
    public class TimeSeriesProgress
    {
        public long TotalPointsExtracted { get; set; }
        public long TotalPointsScanned { get; set; }
        public double PointsScannedPerSecond { get; set; }
        public double PointsExtractedPerSecond { get; set; }
        public double ProgressPercent { get; set; }
    }
}

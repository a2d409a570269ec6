/*
 * Names six aggregation kinds: first, last, minimum, maximum, sum and average.
 */
namespace Quavozo.Data.TimeSeries
{
    public enum TimeSeriesAggregation
    {
        First, Last, Min, Max, Sum, Average
    }
}

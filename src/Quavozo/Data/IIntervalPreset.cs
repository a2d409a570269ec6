/*
 * Presets that turn one filtered time interval into another.
 */
using Quavozo.TimeSeries;

namespace Quavozo.Data
{
    public interface IIntervalPreset
    {
        QdbFilteredTimeInterval Apply(QdbFilteredTimeInterval range);
    }
}

/*
 * Holds the choices offered by the layout and sampling pickers and the current selection of each.
 * Changing a selection only stores the value and raises PropertyChanged, leaving any effect to
 * whoever listens.
 */
using System.Collections.Generic;
using Quavozo.Data.Sampling;
using Quavozo.Excel.Mvvm;

namespace Quavozo.Excel.TimeSeries.UI
{
    /// <summary>
    /// The layout and sampling pickers.
    /// </summary>
    public class AggregationViewModel : ViewModel
    {
        /// <summary>
        /// A fixed list that pairs each of the two Layout values with its display name.
        /// </summary>
        public IReadOnlyList<LayoutItem> AvailableLayouts { get; } = new[]
        {
            new LayoutItem {Value = Layout.ColumnsForEachSeries, Name = "Columns for each series"},
            new LayoutItem {Value = Layout.LinesForEachSeries, Name = "Lines for each series"},
        };

        public LayoutItem SelectedLayout
        {
            get => GetProperty<LayoutItem>();
            set => SetProperty(value);
        }

        /// <summary>
        /// Sampling choices come directly from Samplings.All.
        /// </summary>
        public IReadOnlyList<ISamplingStrategy> AvailableSamplings => Samplings.All;

        public ISamplingStrategy SelectedSampling
        {
            get => GetProperty<ISamplingStrategy>();
            set => SetProperty(value);
        }

        public class LayoutItem
        {
            public Layout Value { get; set; }

            public string Name { get; set; }
        }
    }
}

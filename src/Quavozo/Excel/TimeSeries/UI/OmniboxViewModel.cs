/*
 * Holds the state of the series search box: the typed term, the result items, whether there are
 * any, and the command run on a chosen result. Every property except SelectResult raises
 * PropertyChanged when it changes.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Quavozo.Excel.Mvvm;

namespace Quavozo.Excel.TimeSeries.UI
{
    /// <summary>
    /// The series search box and its results.
    /// </summary>
    internal class OmniboxViewModel : ViewModel
    {
        public string SearchTerm
        {
            get => GetProperty<string>();
            set => SetProperty(value);
        }

        public IReadOnlyList<ResultItem> Results
        {
            get => GetProperty<IReadOnlyList<ResultItem>>();
            set => SetProperty(value);
        }

        /// <summary>
        /// Stored separately rather than derived from Results, so whoever sets Results must keep
        /// this in step.
        /// </summary>
        public bool HasResults
        {
            get => GetProperty<bool>();
            set => SetProperty(value);
        }

        public ICommand SelectResult { get; set; }

        public class ResultItem
        {
            public string Text { get; set; }
        }
    }
}

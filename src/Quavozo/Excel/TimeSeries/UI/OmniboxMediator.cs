/*
 * Links the search box to the model: typing runs the model's series search, new results are
 * wrapped for display, and picking a result selects that series. Dispose removes the command and
 * both subscriptions.
 */
using System;
using System.Linq;
using Quavozo.Excel.Mvvm;

namespace Quavozo.Excel.TimeSeries.UI
{
    internal class OmniboxMediator : IDisposable
    {
        private readonly Model _model;
        private readonly OmniboxViewModel _vm;

        public OmniboxMediator(Model model, OmniboxViewModel vm)
        {
            _model = model;
            _vm = vm;

            _model.PropertyChanged += OnModelChanged;
            _vm.PropertyChanged += OnViewModelChanged;
            _vm.SelectResult = new DelegateCommand(OnResultSelected);
        }

        public void Dispose()
        {
            _vm.SelectResult = null;
            _vm.PropertyChanged -= OnViewModelChanged;
            _model.PropertyChanged -= OnModelChanged;
        }

        private void OnModelChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(_model.SearchResults):
                    // Each text becomes a ResultItem, and HasResults follows whether the list is
                    // empty.
                    _vm.Results = _model.SearchResults.Select(x => new OmniboxViewModel.ResultItem {Text = x}).ToList();
                    _vm.HasResults = _vm.Results.Any();
                    break;

                default:
                    break;
            }
        }

        private void OnResultSelected(object arg)
        {
            // Clearing the term raises a view-model change, which runs a search for the empty
            // term.
            _vm.SearchTerm = "";
            // The argument must be a ResultItem, as built from SearchResults.
            _model.SelectSeries(((OmniboxViewModel.ResultItem)arg).Text);
        }

        private async void OnViewModelChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(_vm.SearchTerm):
                    // Every change of the term starts a search; the handler returns to the caller
                    // at the first await.
                    await _model.FindSeries(_vm.SearchTerm);
                    break;

                default:
                    break;
            }
        }
    }
}

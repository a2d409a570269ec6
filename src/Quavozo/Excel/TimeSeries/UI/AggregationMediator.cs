/*
 * Keeps the layout and sampling in sync between Model and the aggregation view model in both
 * directions. The constructor copies model values into the view model before subscribing to either
 * side, and Dispose removes both subscriptions.
 */
using System;
using System.Linq;

namespace Quavozo.Excel.TimeSeries.UI
{
    public class AggregationMediator : IDisposable
    {
        private readonly Model _model;
        private readonly AggregationViewModel _vm;

        public AggregationMediator(Model model, AggregationViewModel vm)
        {
            _vm = vm;
            _model = model;

            OnModelChanged(model, null);
            _model.PropertyChanged += OnModelChanged;
            _vm.PropertyChanged += OnViewModelChanged;
        }

        public void Dispose()
        {
            _vm.PropertyChanged -= OnViewModelChanged;
            _model.PropertyChanged -= OnModelChanged;
        }

        private void OnViewModelChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any view-model property change writes both values back, whichever property changed.
            _model.Layout = _vm.SelectedLayout.Value;
            _model.Sampling = _vm.SelectedSampling;
        }

        private void OnModelChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // SingleOrDefault gives null when no available layout matches the model's layout.
            _vm.SelectedLayout = _vm.AvailableLayouts.SingleOrDefault(x => x.Value == _model.Layout);
            _vm.SelectedSampling = _model.Sampling;
        }
    }
}

/*
 * Syncs the date-range picker with the model's selected and available intervals and wires each
 * preset to the model. The view shows an inclusive last day while the model keeps an end one day
 * later, so days are subtracted and added at the boundary. Display dates fall back from the
 * selection to the available range to today.
 */
using System;
using Quavozo.Excel.Mvvm;
using Quavozo.TimeSeries;

namespace Quavozo.Excel.TimeSeries.UI
{
    public class IntervalMediator : IDisposable
    {
        private readonly Model _model;
        private readonly IntervalViewModel _vm;

        public IntervalMediator(Model model, IntervalViewModel vm)
        {
            _model = model;
            _vm = vm;

            // The view is filled from the model before any handler is attached.
            OnModelChanged(this, null);

            foreach (var preset in _vm.Presets)
            {
                // Each preset sends its own Name to the model, which later comes back through
                // IntervalPreset to mark it selected.
                preset.Apply = new DelegateCommand(arg => _model.ApplyIntervalPreset(preset.Name));
            }

            _model.PropertyChanged += OnModelChanged;
            _vm.PropertyChanged += OnViewModelChanged;
        }

        public void Dispose()
        {
            foreach (var preset in _vm.Presets)
            {
                preset.Apply = null;
            }

            _vm.PropertyChanged -= OnViewModelChanged;
            _model.PropertyChanged -= OnModelChanged;
        }

        private void OnModelChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            foreach (var preset in _vm.Presets)
            {
                preset.IsSelected = _model.IntervalPreset == preset.Name;
            }

            _vm.SelectedBegin = _model.SelectedInterval?.Begin;
            // For example, a model end at the start of the 11th shows as the 10th, the last full
            // day covered.
            _vm.SelectedEnd = _model.SelectedInterval?.End.AddDays(-1);
            _vm.AvailableBegin = _model.AvailableInterval?.Begin;
            _vm.AvailableEnd = _model.AvailableInterval?.End;

            // Display dates cannot be null, so they fall back to the available range and then to
            // today.
            _vm.DisplayBegin = _vm.SelectedBegin ?? _vm.AvailableBegin ?? DateTime.Today;
            _vm.DisplayEnd = _vm.SelectedEnd ?? _vm.AvailableEnd ?? DateTime.Today;
        }

        private void OnViewModelChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IntervalViewModel.SelectedBegin) ||
                e.PropertyName == nameof(IntervalViewModel.SelectedEnd))
            {
                // Adds the day back so the model's end is just after the last selected day.
                _model.SetInterval(_vm.SelectedBegin, _vm.SelectedEnd?.AddDays(1));
            }
        }
    }
}

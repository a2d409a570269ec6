/*
 * Builds a Model for the table, one view model for each panel, and a mediator joining each view
 * model to the model, then binds the panels to their view models. Progress from the table's
 * download is moved to the window's thread and shown on the progress bar. Closing unsubscribes
 * from progress, disposes the mediators and then the model.
 */
using System;
using System.Windows;

namespace Quavozo.Excel.TimeSeries.UI
{
    /// <summary>
    /// Edits one table's configuration through a Model, and shows the table's progress.
    /// </summary>
    public partial class TimeSeriesWindow : Window
    {
        private readonly TimeSeriesObject _table;
        private readonly Model _model;
        private readonly IDisposable[] _mediators;

        public TimeSeriesWindow(TimeSeriesObject table)
        {
            InitializeComponent();

            _table = table;
            _model = new Model(table);
            var omniboxViewModel = new OmniboxViewModel();
            var intervalViewModel = new IntervalViewModel();
            var aggregationViewModel = new AggregationViewModel();
            var errorViewModel = new ErrorViewModel();

            // The mediators set the commands, which the views read once, so they come first.
            _mediators = new IDisposable[]
            {
                new OmniboxMediator(_model, omniboxViewModel),
                new IntervalMediator(_model, intervalViewModel),
                new AggregationMediator(_model, aggregationViewModel),
                new ErrorMediator(_model, errorViewModel),
            };
            omnibox.DataContext = omniboxViewModel;
            interval.DataContext = intervalViewModel;
            aggregation.DataContext = aggregationViewModel;
            error.DataContext = errorViewModel;

            _table.ProgressChanged += OnProgressChanged;
        }

        /// <summary>
        /// Raised on the download thread.
        /// </summary>
        private void OnProgressChanged(object sender, TimeSeriesProgress e)
        {
            // BeginInvoke queues the update on the window's thread without making the download
            // thread wait.
            Dispatcher.BeginInvoke(new Action(() => progress.Value = e.ProgressPercent));
        }

        protected override void OnClosed(EventArgs e)
        {
            _table.ProgressChanged -= OnProgressChanged;
            // The mediators are disposed before the model, which closes the qdb cluster.
            foreach (var mediator in _mediators)
                mediator.Dispose();
            _model.Dispose();
            base.OnClosed(e);
        }
    }
}

/*
 * Wraps one scheduled item for display. A dispatcher timer copies its progress, rate, status and
 * message into observable properties every 100 ms, and each warning the item raises is added to an
 * observable list. Reading the item on a timer means the view sees values that are at most one
 * tick old.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using Quavozo.Uploader.Core;
using Quavozo.Uploader.Gui.Mvvm;

namespace Quavozo.Uploader.Gui
{
    class ScheduledItemViewModel : ViewModel
    {
        private readonly IScheduledItem _item;

        public ScheduledItemViewModel(IScheduledItem item)
        {
            _item = item;

            // The timer fires on the dispatcher of the thread that constructs this view model, so
            // the setters below run there.
            var updateTimer = new DispatcherTimer();
            updateTimer.Interval = TimeSpan.FromMilliseconds(100);
            updateTimer.Tick += OnTimerTick;
            updateTimer.Start();

            Warnings = new ObservableCollection<WarningViewModel>();
            item.WarningAdded += x => Warnings.Add(new WarningViewModel(x));
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            Progress = _item.Progress;

            // The rate gets one optional decimal in a scaled unit. For example, 25,000,000 is
            // above 1e7 and shows as "25 MIOPS", and 12,345 is above 1e4 and shows as "12.3
            // kIOPS". Values up to 10,000 stay unscaled.
            if (_item.Frequency > 1e10)
            {
                Frequency = $"{_item.Frequency/1e9:0.#} GIOPS";                
            }
            else if (_item.Frequency > 1e7)
            {
                Frequency = $"{_item.Frequency / 1e6:0.#} MIOPS";
            }
            else if (_item.Frequency > 1e4)
            {
                Frequency = $"{_item.Frequency / 1e3:0.#} kIOPS";
            }
            else if (_item.Frequency > 0)
            {
                Frequency = $"{_item.Frequency:0.0#} IOPS";
            }
            else
            {
                // Zero and negative rates show as an empty string.
                Frequency = "";
            }

            Status = _item.Status;
            StatusMessage = _item.StatusMessage;
        }

        public string Name => _item.FilePath;

        public ObservableCollection<WarningViewModel> Warnings { get; }

        public double Progress { get { return GetProperty<double>(); } set { SetProperty(value); } }

        public string Frequency { get { return GetProperty<string>(); } set { SetProperty(value); } }

        public ScheduledItemStatus Status { get { return GetProperty<ScheduledItemStatus>(); } set { SetProperty(value); } }

        public string StatusMessage { get { return GetProperty<string>(); } set { SetProperty(value); } }
    }
}

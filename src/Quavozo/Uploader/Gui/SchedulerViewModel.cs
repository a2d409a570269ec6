/*
 * Exposes the scheduler's items as an observable list of item view models, adding one view model
 * each time the scheduler raises ItemAdded.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using Quavozo.Uploader.Core;

namespace Quavozo.Uploader.Gui
{
    class SchedulerViewModel
    {
        private readonly Scheduler _scheduler;
        private readonly Dispatcher _dispatcher;
        
        public SchedulerViewModel(Scheduler scheduler)
        {
            _scheduler = scheduler;
            Items = new ObservableCollection<ScheduledItemViewModel>();
            // The dispatcher is captured at construction, so additions are marshalled to the
            // thread that created this view model.
            _dispatcher = Dispatcher.CurrentDispatcher;

            // BeginInvoke queues the addition, so the item appears in the list after the event
            // handler returns.
            scheduler.ItemAdded += x => _dispatcher.BeginInvoke(new Action(() => { Items.Add(new ScheduledItemViewModel(x)); }));
        }

        public ObservableCollection<ScheduledItemViewModel> Items { get; }
    }
}

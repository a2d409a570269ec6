/*
 * Root data context that wraps the global scheduler in its view model.
 */
namespace Quavozo.Uploader.Gui
{
    class MainWindowViewModel
    {
        public MainWindowViewModel()
        {
            Scheduler = new SchedulerViewModel(TimeSeriesUploader.Globals.Scheduler);
        }

        public SchedulerViewModel Scheduler { get; }
    }
}

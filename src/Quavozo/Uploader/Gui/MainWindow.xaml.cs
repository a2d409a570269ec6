/*
 * Main window code-behind that turns dropped files into scheduler jobs and switches between a
 * highlighted drop area and the schedule list. Drag-enter highlights the drop area and hides the
 * schedule. A drop enqueues each path and shows the schedule. Drag-leave shows the schedule only
 * if the global scheduler holds items.
 */
using System.Linq;
using System.Windows;
using Quavozo.Uploader.Gui.Mvvm;

namespace Quavozo.Uploader.Gui
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            DataContext = new MainWindowViewModel();

            // The window starts with the schedule hidden and the drop area dimmed.
            schedule.Visibility = Visibility.Hidden;
            dropArea.Opacity = 0.5;
        }

        private async void OnDrop(object sender, DragEventArgs e)
        {
            // Drags that carry no file list are ignored and left unhandled.
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                return;
            }

            string[] filePaths = (string[]) e.Data.GetData(DataFormats.FileDrop);

            foreach (string filePath in filePaths)
            {
                // Each call is awaited before the next starts, so paths are enqueued in the order
                // the drop supplied them.
                await TimeSeriesUploader.Globals.Scheduler.EnqueueAsync(filePath);
            }

            // After a drop the schedule is shown without checking how many items the scheduler
            // holds.
            LeaveDropableState(true);
            e.Handled = true;
        }

        private void OnDragEnter(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                return;
            }

            EnterDropableState();
            e.Handled = true;
        }

        private void OnDragLeave(object sender, DragEventArgs e)
        {
            LeaveDropableState(TimeSeriesUploader.Globals.Scheduler.Items.Any());
        }

        private void EnterDropableState()
        {
            dropArea.Opacity = 1.0;
            schedule.Visibility = Visibility.Hidden;
        }

        private void LeaveDropableState(bool show)
        {
            dropArea.Opacity = 0.5;
            schedule.Visibility = show ? Visibility.Visible : Visibility.Hidden;
        }
    }
}

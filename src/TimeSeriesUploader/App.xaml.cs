using System.Windows;
using Quavozo.Uploader.Gui;

namespace TimeSeriesUploader
{
    /// <summary>
    /// Sets up the globals before the main window opens and cleans them up at exit.
    /// </summary>
    public partial class App : Application
    {
        private void OnStartup(object sender, StartupEventArgs e)
        {
            Globals.Initialize();
            new MainWindow().Show();
        }

        private void OnExit(object sender, ExitEventArgs e)
        {
            Globals.Cleanup();
        }
    }
}

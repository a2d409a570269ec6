/*
 * View model for the error view: the message text and a copy command that ErrorMediator assigns.
 */
using System.Windows.Input;
using Quavozo.Excel.Mvvm;

namespace Quavozo.Excel.TimeSeries.UI
{
    internal class ErrorViewModel : ViewModel
    {
        public string Message
        {
            get => GetProperty<string>();
            set => SetProperty(value);
        }

        public ICommand CopyToClipboard { get; set; }

        public ErrorViewModel()
        {
            // The sample message exists only in the designer, to preview wrapping.
            if (!InDesignMode) return;

            Message = "This is the exception message. It's very long so we see what happens when the text wraps.";
        }
    }
}

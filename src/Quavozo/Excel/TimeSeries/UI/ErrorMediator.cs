/*
 * Shows the model's current error message in the error view model and copies the full error text
 * to the clipboard on command. The message is updated only when the model's Error property
 * changes; Dispose removes the command and the subscription.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Quavozo.Excel.Mvvm;

namespace Quavozo.Excel.TimeSeries.UI
{
    internal class ErrorMediator : IDisposable
    {
        private readonly Model _model;
        private readonly ErrorViewModel _vm;

        public ErrorMediator(Model model, ErrorViewModel vm)
        {
            _model = model;
            _vm = vm;

            _model.PropertyChanged += OnModelChanged;
            _vm.CopyToClipboard = new DelegateCommand(OnCopyToClipboard);
        }

        public void Dispose()
        {
            _vm.CopyToClipboard = null;
            _model.PropertyChanged -= OnModelChanged;
        }

        private void OnModelChanged(object sender, PropertyChangedEventArgs ea)
        {
            // Model changes to any other property are ignored.
            if (ea.PropertyName != "Error")
            {
                return;
            }

            _vm.Message = _model.Error.Message;
        }

        private void OnCopyToClipboard(object arg)
        {
            // ToString gives the exception type, message and stack trace, not just the message
            // shown.
            Clipboard.SetText(_model.Error.ToString());
        }
    }
}

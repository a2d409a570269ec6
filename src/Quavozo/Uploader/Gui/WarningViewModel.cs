/*
 * Read-only adapter that exposes a warning's line number and message for binding.
 */
using Quavozo.Uploader.Core;

namespace Quavozo.Uploader.Gui
{
    class WarningViewModel
    {
        private readonly Warning _warning;

        public WarningViewModel(Warning warning)
        {
            _warning = warning;
        }

        public int Line => _warning.Line;

        public string Message => _warning.Message;
    }
}

using System.Windows.Controls;

namespace Quavozo.Excel.TimeSeries.UI
{
    /// <summary>
    /// Interaction logic for ErrorView.xaml
    /// </summary>
    public partial class ErrorView : UserControl
    {
        /// <summary>
        /// Code-behind for the error view.
        /// </summary>
        public ErrorView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Base for the window's view models, reporting whether the WPF designer hosts them.
 */
using System.ComponentModel;
using System.Windows;

namespace Quavozo.Excel.Mvvm
{
    public abstract class ViewModel : ObservableObject
    {
        public static readonly bool InDesignMode = DesignerProperties.GetIsInDesignMode(new DependencyObject());
    }
}

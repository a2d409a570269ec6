/*
 * Base for view models that adds a flag telling whether code runs inside a XAML designer.
 */
using System.ComponentModel;
using System.Windows;

namespace Quavozo.Uploader.Gui.Mvvm
{
    public abstract class ViewModel : ObservableObject
    {
        protected ViewModel()
        {
        }

        public static readonly bool InDesignMode = DesignerProperties.GetIsInDesignMode(new DependencyObject());
    }
}

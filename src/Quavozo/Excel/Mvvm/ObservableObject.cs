/*
 * Backs property getters and setters with one dictionary keyed by the calling member's name, so a
 * property needs no field of its own. A setter raises PropertyChanged only when the new value
 * differs from the stored one by the type's default equality comparer.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Quavozo.Excel.Mvvm
{
    /// <summary>
    /// Keeps property values by the name of the calling property and raises PropertyChanged when
    /// one changes.
    /// </summary>
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected T GetProperty<T>([CallerMemberName] string name = null)
        {
            object value;
            // A name never set reads as default(T), such as null or false.
            return _values.TryGetValue(name, out value) ? (T) value : default(T);
        }

        protected bool SetProperty<T>(T value, [CallerMemberName] string name = null)
        {
            // Setting a value equal to the stored one, or default(T) on a name never set, stores
            // nothing and raises no event.
            if (EqualityComparer<T>.Default.Equals(GetProperty<T>(name), value))
                return false;

            _values[name] = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            return true;
        }
    }
}

using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace evdaro.Application
{
    /// <summary>
    /// Base of view models and bindable settings: raises PropertyChanged when a value changes.
    /// An empty property name tells the bindings that every property may have changed.
    /// </summary>
    public class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace evdaro.Wpf
{
    /// <summary>
    /// Base of bindable classes. The handlers are not serialized with the object.
    /// </summary>
    [Serializable]
    public class NotifyPropertyChanged : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

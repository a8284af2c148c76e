/*
 * Wraps a CheckBoxDataObject and reads and writes its Checked flag directly. PropertyChanged is
 * raised only when the value actually changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace solnevo
{
    public class CheckBoxViewModel<T> : INotifyPropertyChanged where T : CheckBoxDataObject
    {
        private T _current;

        public CheckBoxViewModel(T obj)
        {
            _current = obj;
        }

        public bool Checked
        {
            get => _current.Checked;
            set
            {
                // Equal values are ignored, so setting the same state again raises no
                // notification.
                if( _current.Checked != value)
                {
                    _current.Checked = value;
                    OnPropertyChanged(nameof(Checked));
                }
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

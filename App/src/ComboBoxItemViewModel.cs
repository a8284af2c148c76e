using System.Collections.Generic;
using System.ComponentModel;

namespace solnevo
{
    /// <summary>
    /// The items of a combo box and the one selected (bound as ItemsSource and SelectedItem).
    /// </summary>
    public class ComboBoxItemViewModel<T> : INotifyPropertyChanged
    {
        private readonly List<T> _items;
        private T _current;

        public ComboBoxItemViewModel(List<T> items, T current)
        {
            _items = items;
            _current = current;
        }

        /// <summary>
        /// The list is exposed as given, and adding to it raises no notification.
        /// </summary>
        public List<T> Items => _items;

        public T Current
        {
            get => _current;
            set
            {
                // Raises PropertyChanged only on a real change by the default comparer, so setting
                // the same item again notifies nothing.
                if (!EqualityComparer<T>.Default.Equals(_current, value))
                {
                    _current = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Current)));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

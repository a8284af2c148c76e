using System.ComponentModel;

namespace solnevo
{
    /// <summary>
    /// Settings of the password boxes' show/hide toggle: IsToggleEnabled lets the toggle reveal the
    /// text; AlwaysShowToggleButton shows the button even while it is disabled.
    /// </summary>
    public class PasswordToggleBoxViewModel : INotifyPropertyChanged
    {
        private bool _alwaysShowToggleButton;
        private bool _isToggleEnabled;

        public PasswordToggleBoxViewModel()
        {
            _alwaysShowToggleButton = false;
            _isToggleEnabled = false;
        }

        public bool AlwaysShowToggleButton
        {
            get => _alwaysShowToggleButton;
            set { _alwaysShowToggleButton = value; changed(nameof(AlwaysShowToggleButton)); }
        }

        public bool IsToggleEnabled
        {
            get => _isToggleEnabled;
            set { _isToggleEnabled = value; changed(nameof(IsToggleEnabled)); }
        }

        /// <summary>
        /// The toggle button is shown when it can be used or when it is always shown.
        /// </summary>
        public bool ShowToggleButton => _alwaysShowToggleButton || _isToggleEnabled;

        private void changed(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowToggleButton)));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

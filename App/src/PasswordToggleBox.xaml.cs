using System.Windows;
using System.Windows.Controls;

namespace solnevo
{
    /// <summary>
    /// A password box whose toggle button (settings from a PasswordToggleBoxViewModel data context)
    /// shows the password as plain text while it is pressed in. Both boxes hold the same text.
    /// </summary>
    public partial class PasswordToggleBox : UserControl
    {
        private bool _syncing;

        public PasswordToggleBox()
        {
            InitializeComponent();

            PART_PasswordBox.PasswordChanged += (s, e) => sync(() => PART_TextBox.Text = PART_PasswordBox.Password);
            PART_TextBox.TextChanged += (s, e) => sync(() => PART_PasswordBox.Password = PART_TextBox.Text);
            PART_ToggleButton.Checked += (s, e) => Focus();
            PART_ToggleButton.Unchecked += (s, e) => Focus();
            // Hiding the text again when the toggle is turned off.
            PART_ToggleButton.IsEnabledChanged += (s, e) => { if (!PART_ToggleButton.IsEnabled) PART_ToggleButton.IsChecked = false; };
        }

        private void sync(System.Action copy)
        {
            if (!_syncing)
            {
                _syncing = true;
                copy();
                _syncing = false;
            }
        }

        public string Password => PART_PasswordBox.Password;

        /// <summary>
        /// Focuses the box that is shown.
        /// </summary>
        public new bool Focus()
        {
            return (PART_ToggleButton.IsChecked == true) ? PART_TextBox.Focus() : PART_PasswordBox.Focus();
        }
    }
}

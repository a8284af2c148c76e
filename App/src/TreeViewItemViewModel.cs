using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace solnevo
{
    /// <summary>
    /// A check-box tree node: checking a node checks its children, and a parent is checked
    /// exactly when all its children are. A node that is not checkable refuses to be checked.
    /// </summary>
    public class TreeViewItemViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Null for a root, where the upward walk in setIsChecked ends.
        /// </summary>
        private readonly TreeViewItemViewModel _parent;
        private readonly ObservableCollection<TreeViewItemViewModel> _children;
        private bool _isChecked;
        private bool _isEnabled;
        private bool _isCheckable;

        public TreeViewItemViewModel(TreeViewItemViewModel parent, bool isChecked)
        {
            _parent = parent;
            _children = new ObservableCollection<TreeViewItemViewModel>();
            _isChecked = isChecked;
            _isEnabled = true;
            _isCheckable = true;
        }

        public ObservableCollection<TreeViewItemViewModel> Children => _children;

        public int CheckedChildrenCount => _children.Count(c => c.IsChecked);

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // Only the public setter enforces IsCheckable. Unchecking always goes through, and
                // a non-checkable child is still checked when its parent is.
                if (value && !_isCheckable)
                {
                    // Tells a bound check box to show the unchanged state again.
                    OnPropertyChanged(nameof(IsChecked));
                    return;
                }
                setIsChecked(value, true, true);
            }
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    OnPropertyChanged(nameof(IsEnabled));
                }
            }
        }

        public bool IsCheckable
        {
            get => _isCheckable;
            set
            {
                if (_isCheckable != value)
                {
                    _isCheckable = value;
                    OnPropertyChanged(nameof(IsCheckable));
                }
            }
        }

        /// <summary>
        /// Children are updated with updateParent false, so the parent is verified once, by the
        /// node where the change began, not once per child.
        /// </summary>
        private void setIsChecked(bool value, bool updateChildren, bool updateParent)
        {
            // Returning on an unchanged value also stops the walk up at the first ancestor whose
            // derived state stays the same, and raises no event.
            if (_isChecked == value)
            {
                return;
            }

            _isChecked = value;

            if (updateChildren)
            {
                foreach (TreeViewItemViewModel child in _children)
                {
                    child.setIsChecked(value, true, false);
                }
            }

            if (updateParent)
            {
                _parent?.verifyCheckState();
            }

            // Raised after descendants and ancestors have changed, so their events come before
            // this node's.
            OnPropertyChanged(nameof(IsChecked));
        }

        private void verifyCheckState()
        {
            // Count > 0 is needed because All is true on an empty list; a parent with no children
            // is verified as unchecked.
            setIsChecked(_children.Count > 0 && _children.All(c => c.IsChecked), false, true);
        }

        /// <summary>
        /// Fills Children; a derived node calls it when its data is set.
        /// </summary>
        protected virtual void LoadChildren()
        {
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

/*
 * Turns a UI element into a clickable toggle: a left click first raises PreviewClick, then runs
 * the base click and flips IsChecked unless a handler marked it handled, and the IsChecked setter
 * calls onCheckChanged, which calls the overridable updateLayout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using sdk;

namespace solnevo {
    public class ObjectCheckerBase<T> : Clickable<T> where T : UIElement, new() {
        protected int _checked = 0;
        protected string _objectName;
        public ObjectCheckerBase(T element = default(T), string objectName="") : base(element) {
            _objectName = objectName;
        }
        protected virtual void onCheckChanged(object s, RoutedEventArgs e) {
            updateLayout();
        }
        protected virtual void onPreviewMouseLeftButtonClicked(object s, MouseButtonEventArgs e) {
            PreviewClick?.Invoke(s, e);
        }
        protected override void onIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e) {
            updateLayout();
        }
        protected override void onMouseLeftButtonClicked(object s, MouseButtonEventArgs e) {
            onPreviewMouseLeftButtonClicked(s, e);
            // A PreviewClick handler that sets Handled cancels both the base click handling and
            // the toggle.
            if (e.Handled) {
                return;
            }
            base.onMouseLeftButtonClicked(s, e);
            IsChecked = !IsChecked;
        }
        public virtual void updateLayout() {
        }
        public virtual event MouseButtonEventHandler PreviewClick;
        public bool IsChecked {
            get {
                return _checked.toBool();
            }
            set {
                // Writes are ignored while the element is disabled, and onCheckChanged gets a null
                // event argument, so overrides must not read it.
                if(_element.enabled() == true && _checked.set(value) != value) {
                    onCheckChanged(this, null);
                }
            }
        }
        public virtual string ObjectName {
            get {
                return _objectName;
            }
            set {
                _objectName = value;
            }
        }
    }
}

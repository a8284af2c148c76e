/*
 * Offers the context's current objects as one group of radio buttons and hands the checked one to
 * a caller-supplied setter. Construction builds one button per object from a clone of
 * CurrentObjects, adds each to the Base panel and records it in _widgets keyed by object. onLoaded
 * checks the button of the object that FnGetSelectedObject returns and scrolls to it. Confirm
 * reads the checked button back through _widgets and calls FnSetSelectedObject.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using sdk;
using Point = System.Windows.Point;

namespace solnevo
{
    public partial class ObjectSelectWindow : Window
    {
        protected PrivacyContext _context;
        /// <summary>
        /// Maps each listed object to its button; onLoaded, scrollToSelectedObject and
        /// checkedObject all look objects up here.
        /// </summary>
        protected Dictionary<PrivacyObject, RadioButton> _widgets;
        protected Func<PrivacyObject> _fnGetSelectedObject;
        protected Func<PrivacyObject, bool> _fnSetSelectedObject;
        public Func<PrivacyObject> FnGetSelectedObject { get { return _fnGetSelectedObject; } set { _fnGetSelectedObject = value; } }
        public Func<PrivacyObject, bool> FnSetSelectedObject { get { return _fnSetSelectedObject; } set { _fnSetSelectedObject = value; } }
        public ObjectSelectWindow() : this(null, null) { }
        public ObjectSelectWindow(PrivacyContext context) : this(null, context) { }
        public ObjectSelectWindow(Window parent, PrivacyContext context)
        {
            InitializeComponent();
            initialize(parent, context);
        }
        protected void initialize(Window parent, PrivacyContext context)
        {
            // set the parent window to make this modal window
            Owner = parent;
            WindowStartupLocation = (parent?.IsVisible == true) ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            _context = context;
            // create object selection widgets
            if(context != null)
            {
                // Buttons are built from a clone of the list, while createWidget still reads the
                // live CurrentObjects for its first and last entries.
                var objs = context.CurrentObjects.clone();
                if(objs != null)
                {
                    _widgets = objs.transform(obj =>
                    {
                        return createWidget(obj);
                    }, new Dictionary<PrivacyObject, RadioButton>());
                }
            }
            this.Loaded += onLoaded;
            ConfirmBtn.Click += onConfirmButtonClicked;
        }
        private void onLoaded(object sender, RoutedEventArgs e)
        {
            this.Title = Singleton<StringTable>.get()[15];
            _widgets.foreach_(kv =>
            {
                // Checks only the button whose key equals the currently selected object; the
                // getter is called again for each button.
                kv.Value.IsChecked = Invoker.invoke(FnGetSelectedObject).equals(kv.Key);
            });
            scrollToSelectedObject();
        }
        private void onConfirmButtonClicked(object sender, RoutedEventArgs e)
        {
            var result = false;
            // retrieve the checked object
            var obj = checkedObject();
            // call the function reference for registering the object
            if(obj != null)
            {
                result = Invoker.invoke(FnSetSelectedObject, obj);
            }
            // check the dialog type
            if(window.isModalWindow())
            {
                DialogResult = result;
                Close();
            }
        }
        protected RadioButton createWidget(PrivacyObject obj)
        {
            RadioButton rbtn = null;
            if(_context != null)
            {
                var objs = _context.CurrentObjects;
                // The first and last entries are compared below to find the case of a
                // single-object list.
                PrivacyObject pbase = objs.first(), plast = objs.last();
                if(obj != null)
                {
                    var f = Singleton<ResourceMap>.get().FnLookUpResource;
                    // The shared GroupName keeps the buttons mutually exclusive, so the user can
                    // check at most one.
                    rbtn = new RadioButton
                    {
                        Style = Invoker.invoke<string, object>(f, "PRV_RADIO_BTN_STYLE") as Style,
                        Padding = new Thickness(10, 0, 10, 0),
                        FontSize = 14,
                        Foreground = Invoker.invoke<string, object>(f, "PRV_CTRL_FORE_BRUSH") as System.Windows.Media.Brush,
                        GroupName = "Objects",
                        Content = ControlHelper.adjustStringSpace(this, obj.Name, 140),
                        Margin = pbase.Equals(obj) && plast.Equals(obj) ? new Thickness(10, 13, 0, 3) : new Thickness(10, 3, 0, 3),
                        IsChecked = false,
                    };
                    if(rbtn != null)
                    {
                        // mouse events
                        rbtn.MouseEnter += onRadioButtonMouseEnter;
                        rbtn.MouseLeave += onRadioButtonMouseLeave;
                        _widgets.setAt(obj, rbtn);
                        var parent = Base;
                        rbtn.addTo(parent);
                    }
                }
            }
            return rbtn;
        }
        protected void scrollToSelectedObject()
        {
            var obj = Invoker.invoke(FnGetSelectedObject);
            var rbtn = _widgets.at(obj);
            if(rbtn != null)
            {
                // The button's top-left in Base coordinates gives its vertical offset, and the
                // scroll moves the selected object's button to the top of the view.
                var ptTest = rbtn.TranslatePoint(new Point(0, 0), Base);
                var fVOff = ptTest.Y;
                ObjectsScrollView.ScrollToVerticalOffset(fVOff);
            }
        }
        protected PrivacyObject checkedObject()
        {
            PrivacyObject selected = null;
            // The first lambda tests each button's IsChecked and the second records its key;
            // selected stays null when no button qualifies.
            _widgets.foreach_(kv =>
            {
                return !NullableExtension.value(kv.Value.IsChecked);
            }, kv =>
                {
                    selected = kv.Key;
                });
            return selected;
        }
        private void onRadioButtonMouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void onRadioButtonMouseLeave(object sender, MouseEventArgs e)
        {
        }
    }
}

/*
 * Shows a dialog where the user enters a begin and an end frame, and then either interpolates or
 * removes the selected object's masks over that range. The constructors store the context, the
 * mode and an optional starting range. onLoaded fills the text boxes, and Confirm or the Return
 * key runs execute(). execute() checks both fields through validate() and the mode's own rules,
 * then passes the object and range to the FnInterpolateMasks or FnRemoveMasks delegate that the
 * caller assigned. Typed numbers are shifted by the context's baseIndex() when read and shifted
 * back when shown, so _range and _target always hold context frame indices.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using sdk;

namespace solnevo
{
    public partial class MaskRangeWindow : Window
    {
        #region MODE
        /// <summary>
        /// Int-backed mode value with implicit conversions both ways, so plain ints and MODE can be
        /// used in place of each other; COUNT is the bound passed to INDEX.valid.
        /// </summary>
        public struct MODE
        {
            public const int INTERPOLATE = 0;
            public const int REMOVE = 1;
            public const int COUNT = 2;

            private int _value;
            public MODE(int v) { _value = v; }
            public static MODE create() { return new MODE(MODE.INTERPOLATE); }
            public static implicit operator int(MODE m) { return m._value; }
            public static implicit operator MODE(int v) { return new MODE(v); }
            public static bool valid(int v) { return INDEX.valid(v, MODE.COUNT); }
            public bool Valid { get { return valid(_value); } }
            public override string ToString()
            {
                // Any value other than the two modes leaves idx at -1 for the string-table lookup.
                var idx = -1;
                switch(_value)
                {
                    case MODE.INTERPOLATE: idx = 18; break;
                    case MODE.REMOVE: idx = 19; break;
                }
                return Singleton<StringTable>.get()[idx];
            }
        }
        #endregion
        /// <summary>
        /// Kept as a plain int and cast to MODE only where the title is built.
        /// </summary>
        protected int _mode;
        protected PrivacyContext _context;
        /// <summary>
        /// Valid frame span, 0 to lastFrameIndex(); it stays null without a context, and then
        /// validate() rejects every input.
        /// </summary>
        protected IndexRange _range;
        /// <summary>
        /// Range shown at load and replaced by the last range execute() accepted, even if a later
        /// check then fails.
        /// </summary>
        protected IndexRange _target;
        protected Func<PrivacyObject> _fnGetSelectedObject;
        protected Func<PrivacyObject, IndexRange, bool> _fnInterpolateMasks;
        protected Func<PrivacyObject, IndexRange, bool> _fnRemoveMasks;
        public Func<PrivacyObject> FnGetSelectedObject { get { return _fnGetSelectedObject; } set { _fnGetSelectedObject = value; } }
        public Func<PrivacyObject, IndexRange, bool> FnInterpolateMasks { get { return _fnInterpolateMasks; } set { _fnInterpolateMasks = value; } }
        public Func<PrivacyObject, IndexRange, bool> FnRemoveMasks { get { return _fnRemoveMasks; } set { _fnRemoveMasks = value; } }
        public MaskRangeWindow() : this(null, null, MODE.create(), null) { }
        public MaskRangeWindow(Window parent) : this(parent, null, MODE.create(), null) { }
        public MaskRangeWindow(PrivacyContext context, int mode = MODE.INTERPOLATE) : this(null, context, mode, null) { }
        public MaskRangeWindow(Window parent, PrivacyContext context, int mode = MODE.INTERPOLATE, IndexRange irng = null)
        {
            InitializeComponent();
            initialize(parent, context, mode, irng);
        }
        protected void initialize(Window parent, PrivacyContext context, int mode, IndexRange irng)
        {
            // set the parent window to make this modal window
            Owner = parent;
            // Centers on the owner only when it is already on screen, because a hidden or null
            // parent has no usable position.
            WindowStartupLocation = (parent?.IsVisible == true) ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            // set the context
            _context = context;
            if(context != null)
            {
                _range = new IndexRange(0, context.lastFrameIndex());
            }
            // set the mode
            _mode = mode;
            // An invalid starting range is dropped, so onLoaded leaves the text boxes as they are.
            _target = (irng != null && irng.valid()) ? irng : null;
            this.Loaded += onLoaded;
            this.KeyDown += onKeyDown;
            ConfirmButton.Click += onConfirmButtonClicked;
            CancelButton.Click += onCancelButtonClicked;
            CloseButton.Click += onCancelButtonClicked;
        }
        //--------------------------------------------------------------------------------
        protected bool validate(string content, ref int value)
        {
            // return clause
            var retc = false;
            // With no valid _range the method returns false and shows no message.
            if(_range?.valid() == true)
            {
                var idx = -1;
                var num = 0;
                if(!int.TryParse(content, out num))
                {
                    idx = 36;
                }
                else
                {
                    // Converts the displayed number to a context frame index; with baseIndex() 1,
                    // typing 0 gives frame 1, and that frame must lie inside _range.
                    num += _context?.baseIndex() ?? 0;
                    if(!_range.contains(num))
                        idx = 224;
                    else
                    {
                        value = num;
                        retc = true;
                    }
                }
                // Message 36 is for text that is not a number and 224 for a number outside the
                // range; a code missing from the table gives no popup.
                if(!retc)
                    if(Singleton<StringTable>.get().contains(idx))
                        invokePopUpMessageWindow(idx);
            }
            return retc;
        }
        //--------------------------------------------------------------------------------
        protected bool execute()
        {
            var retc = false;
            var idx = -1;
            var c0 = BeginTextBox.Text;
            var c1 = EndTextBox.Text;
            var i0 = -1;
            var i1 = -1;
            var obj = Invoker.invoke(FnGetSelectedObject); 

            // The && stops at the first bad field, so the user sees at most one validation
            // message.
            if(retc = validate(c0, ref i0) && validate(c1, ref i1))
            {
                var ir = new IndexRange(i0, i1);
                if(ir.valid())
                {
                    _target = ir;
                    var ctx = _context;
                    if(ctx != null)
                    {
                        // A null selected object fails with idx still -1. Interpolation also needs
                        // masks on both end frames and two different frames, but removal skips
                        // these checks.
                        if((retc = (obj != null)) && _mode == MODE.INTERPOLATE)
                        {
                            var sr0 = ctx.mask(obj, i0);
                            var sr1 = ctx.mask(obj, i1);
                            if(sr0.empty() || sr1.empty())
                            {
                                idx = 37;
                                retc = false;
                            }
                            else if(i0 == i1)
                            {
                                idx = 312;
                                retc = false;
                            }
                        }
                    }
                }
                else
                {
                    idx = 37;
                    retc = false;
                }
                // A code missing from the string table (such as -1 for the missing object) is only
                // logged.
                if(!retc)
                {
                    if(Singleton<StringTable>.get().contains(idx))
                        invokePopUpMessageWindow(idx);
                    else
                        Profile.printGeneral(-1, "MaskRangeWindow execute Failed - error string code : {0}", idx);
                }
                else
                {
                    // On success the delegate's own result becomes the return value, so a failed
                    // delegate keeps the dialog open.
                    retc = _mode == MODE.INTERPOLATE ?
                           Invoker.invoke(FnInterpolateMasks, obj, ir) :
                           Invoker.invoke(FnRemoveMasks, obj, ir);
                }
            }
            return retc;
        }
        private void onLoaded(object sender, RoutedEventArgs e)
        {
            // set the title
            this.Title = ((MODE)_mode).ToString();
            if(_target?.valid() == true)
            {
                int bo = _context?.baseIndex() ?? 0;
                // Reverses validate()'s shift; with baseIndex() 1, a target of 1..5 is shown as
                // 0..4.
                int va = _target.Begin - bo;
                int vb = _target.End - bo;
                BeginTextBox.Text = va.ToString("D");
                EndTextBox.Text = vb.ToString("D");
            }
            // initialize ...
            ResizeMode = ResizeMode.NoResize;
            Keyboard.Focus(ConfirmButton);
        }
        private void onKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
                // Passes null event args; the confirm handler does not read them.
                onConfirmButtonClicked(sender, null);
            }
        }
        private void onConfirmButtonClicked(object sender, RoutedEventArgs e)
        {
            var result = execute();
            // check the dialog type
            if(window.isModalWindow())
            {
                // Closes only on success, so a modal dialog stays open for the user to correct bad
                // input.
                if(result)
                {
                    DialogResult = result;
                    Close();
                }
            }
        }
        private void onCancelButtonClicked(object sender, RoutedEventArgs e)
        {
            // check the dialog type
            if(window.isModalWindow())
            {
                DialogResult = false;
                Close();
            }
        }
        /// <summary>
        /// Resolves only the message text; header and title codes of -1 give null strings.
        /// </summary>
        private void invokePopUpMessageWindow(int messageCode, int usage = 0) { invokePopUpMessageWindow(-1, messageCode, -1, 0); }
        private void invokePopUpMessageWindow(int headerCode, int messageCode, int titleCode, int usage = 0)
        {
            string headerStr = INDEX.valid(headerCode) ? Singleton<StringTable>.get()[headerCode] : null;
            string messageStr = INDEX.valid(messageCode) ? Singleton<StringTable>.get()[messageCode] : null;
            string titleStr = INDEX.valid(titleCode) ? Singleton<StringTable>.get()[titleCode] : null;

            int modal = 0;
            // Runs synchronously on the window's dispatcher at Send priority, so the message
            // window is created before validate() or execute() returns.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() =>
            {
                new MessageWindow(this, headerStr, messageStr, titleStr, usage, modal, headerStr.isNullOrEmpty(), false, null);
            }));
        }
    }
}

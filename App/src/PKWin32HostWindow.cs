/*
 * Hosts a native Win32 child window inside a WPF dialog. Win32HostControl creates a fixed-size
 * window of the built-in static class when WPF asks the HwndHost for its window, and destroys it
 * when WPF tears the host down. Win32HostWindow builds that control in its constructor but
 * attaches it to its host element only on Loaded, so BuildWindowCore runs once the dialog has its
 * own handle. Other threads can close or hide the dialog through blocking Dispatcher calls, and
 * forceActivation brings the dialog and its owner chain to the front.
 */
using Microsoft.Win32;
using sdk;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace solnevo
{
    /// <summary>
    /// The hosted native window's size is fixed at construction, and its handle is read through
    /// Control once WPF has built it.
    /// </summary>
    public class Win32HostControl : HwndHost
    {
        [DllImport("user32.dll", EntryPoint = "CreateWindowEx", CharSet = CharSet.Unicode)]
        internal static extern System.IntPtr CreateWindowEx(
            int     dwExStyle,
            string  lpszClassName,
            string  lpszWindowName,
            int     style,
            int     x, int y,
            int     width, int height,
            System.IntPtr hwndParent,
            System.IntPtr hMenu,
            System.IntPtr hInst,
            [MarshalAs(UnmanagedType.AsAny)] object pvParam);

        [DllImport("user32.dll", EntryPoint = "DestroyWindow", CharSet = CharSet.Unicode)]
        internal static extern bool DestroyWindow(System.IntPtr hwnd);

        /// <summary>
        /// WS_CHILD and WS_VISIBLE are combined for the child window, and HOST_ID travels in the
        /// hMenu slot, which for a child window carries its control ID.
        /// </summary>
        internal const int
              WS_CHILD      = 0x40000000,
              WS_VISIBLE    = 0x10000000,

              HOST_ID       = 0x00000002,
              WS_VSCROLL    = 0x00200000,
              WS_BORDER     = 0x00800000;

        /// <summary>
        /// Zero until BuildWindowCore runs; DestroyWindowCore does not reset it, so Control keeps
        /// the old handle after teardown.
        /// </summary>
        private System.IntPtr _control;

        private int _width;
        private int _height;

        /// <summary>
        /// Width and height are in pixels, as CreateWindowEx takes them, and are read only in
        /// BuildWindowCore, so they cannot change the window after it is built.
        /// </summary>
        public Win32HostControl(int width, int height)
        {
            this._control   = default(System.IntPtr);

            this._width     = width;
            this._height    = height;
        }

        /// <summary>
        /// WPF calls this with the host's parent handle; the new handle is stored for Control and
        /// returned in a HandleRef tied to this object.
        /// </summary>
        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            this._control = CreateWindowEx(
                0,
                "static",
                "",
                WS_CHILD | WS_VISIBLE,
                0, 0,
                this._width, this._height,
                hwndParent.Handle,
                (System.IntPtr)HOST_ID,
                System.IntPtr.Zero,
                0);

            return new HandleRef(this, this._control);
        }

        /// <summary>
        /// WPF passes the handle that BuildWindowCore returned.
        /// </summary>
        protected override void DestroyWindowCore(HandleRef hwnd)
        {
            DestroyWindow(hwnd.Handle);
        }

        public System.IntPtr Control { get => this._control; }
    }

    public partial class Win32HostWindow : Window
    {
        private Window _parent;

        private Win32HostControl _hostedChild;

        private int _childWidth     = 320;
        private int _childHeight    = 240;

        public Win32HostWindow(Window parent, int cx, int cy)
        {
            this.InitializeComponent();

            this._parent            = parent;
            
            this.Loaded             += onLoaded;
            this.KeyDown            += onKeyDown;
            this.CloseButton.Click  += (s, e) => this.makeClose();

            // A null or hidden parent is not used as owner, so the dialog then centers on the
            // screen instead.
            this.Owner                              = this._parent?.IsVisible ?? false ? this._parent : null;
            this.WindowStartupLocation              = null != this.Owner ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;

            this._childWidth        = cx;
            this._childHeight       = cy;

            // Built here but not attached until onLoaded.
            this._hostedChild       = new Win32HostControl(this._childWidth, this._childHeight);

        }

        private void onLoaded(object sender, RoutedEventArgs e)
        {
            this.Win32HostControlElement.Child  = this._hostedChild;
            this.ResizeMode                     = ResizeMode.NoResize;
        }

        private void onKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        protected void makeClose()
        {
            this.Close();
        }

        protected void makeHide()
        {
            this.Hide();
        }

        public void closeByOthers()
        {
            // Invoke at Send priority blocks the calling thread until Close has run on the UI
            // thread.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new System.Action(this.makeClose));
        }

        public void hideByOthers()
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new System.Action(this.makeHide));
        }

        public void forceActivation()
        {
            // Setting Topmost to true and back to false raises the dialog to the top of the
            // z-order without leaving it topmost.
            this.ShowInTaskbar  = false;
            this.Topmost        = true;
            this.Topmost        = false;

            recurseActivateOwner(this);
        }

        /// <summary>
        /// Owners are activated before their owned window, so for A owning B owning this dialog the
        /// order is A, B, then this dialog, which ends up active.
        /// </summary>
        protected static void recurseActivateOwner(Window w)
        {
            if (null != w)
            {
                recurseActivateOwner(w.Owner);

                if (!w.IsActive)
                {
                    w.Activate();
                }
            }
        }

        public Win32HostControl HostedChild { get => this._hostedChild; }
    }
}

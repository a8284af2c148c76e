/*
 * Reads monitor geometry through Win32. Monitors.update clears a dictionary owned by the
 * MonitorInfoContainer singleton and calls EnumDisplayMonitors. The static enumerate callback
 * stores each monitor with valid rectangles in that same dictionary, keyed by device name, so both
 * singletons see one shared set of entries. Biggest and Smallest scan those entries by area, and
 * MonitorHelper.get returns the monitor and work area for a single WPF window.
 */
using sdk;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using Rect = sdk.Rect;

namespace solnevo
{
    /// <summary>
    /// The int and uint conversions only cast the bits, so -1 becomes uint.MaxValue and converts
    /// back to -1.
    /// </summary>
    public struct HIT_TEST
    {
        public const int CLIENT = 0x01;
        public const int CAPTION = 0x02;
        public const int BORDER = 0x12;
        private uint _value;
        public HIT_TEST(uint v) { _value = v; }
        public static implicit operator uint(HIT_TEST p) { return p._value; }
        public static implicit operator HIT_TEST(uint v) { return new HIT_TEST(v); }
        public static implicit operator int(HIT_TEST p) { return (int)p._value; }
        public static implicit operator HIT_TEST(int v) { return new HIT_TEST((uint)v); }
    }

    public class MonitorInfo
    {
        private string _device;
        private Rect _rect;
        private Rect _workRect;
        private uint _flags;

        public MonitorInfo() { _device = ""; _rect = new(); _workRect = new(); }
        public MonitorInfo(string device, Rect rect, Rect workRect, uint flags = 0u)
        {
            _device = device;
            _rect = rect;
            _workRect = workRect;
            _flags = flags;
        }
        public MonitorInfo(MONITOR_INFO_EX mie) {
            _device = mie.szDevice.toString();
            _rect = mie.rcMonitor;
            _workRect = mie.rcWork;
            _flags = mie.dwFlags;
        }

        public string Device { get => _device; }
        public Rect Rect { get => _rect; }
        public Rect WorkRect { get => _workRect; }
        public uint Flags { get => _flags; }

        /// <summary>
        /// Both the full monitor rectangle and the work rectangle must be valid; the enumerate
        /// callback stores a monitor only when this is true.
        /// </summary>
        public bool HasValidRegion { get => _rect.valid() && _workRect.valid(); }

        public static implicit operator MONITOR_INFO_EX(MonitorInfo obj)
        {
            MONITOR_INFO_EX mie = MONITOR_INFO_EX.create();
            if (obj is not null)
            {
                mie.rcMonitor = obj.Rect;
                mie.rcWork = obj.WorkRect;
                mie.szDevice = obj.Device.toCharArray(mie.szDevice);
                mie.dwFlags = obj.Flags;
            }
            return mie;
        }
        public static implicit operator MonitorInfo(MONITOR_INFO_EX p) { return new(p); }

        public override string ToString() { return new StringBuilder().AppendFormat("Monitor Info - Name:{0} Rect:{1} WorkRect:{2}", _device, _rect.ToString(), _workRect.ToString()).ToString(); }
    }

    /// <summary>
    /// Owns the dictionary that Monitors holds by reference and that the static enumerate callback
    /// fills.
    /// </summary>
    public class MonitorInfoContainer : Singleton<MonitorInfoContainer>
    {
        private Dictionary<string, MonitorInfo> _container;
        public MonitorInfoContainer() { _container = new(); }
        public Dictionary<string, MonitorInfo> Container { get => _container; }
    }


    // Monitors singleton helper class and methods
    public class Monitors : Singleton<Monitors>
    {
        private Dictionary<string, MonitorInfo> _container;
        public Monitors() : this(true) { }
        /// <summary>
        /// Uses the container singleton's dictionary instead of its own, because the static
        /// callback can reach only that singleton.
        /// </summary>
        public Monitors(bool build) { _container = MonitorInfoContainer.get().Container; if (build) update(); }
        User32.FN_MONITOR_ENUM_PROC _callback = new User32.FN_MONITOR_ENUM_PROC(enumerate);
        /// <summary>
        /// Returns true only when the enumeration call succeeds and at least one monitor was
        /// stored. A system whose monitors all fail GetMonitorInfo or the region check gives false.
        /// </summary>
        public bool update()
        {
            bool ret = false;
            _container.clear();     //leave no record from before
            ret = User32.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, new User32.FN_MONITOR_ENUM_PROC(enumerate), IntPtr.Zero);
            if (ret) ret = !_container.empty();
            return ret;
        }

        /// <summary>
        /// Returns true for every monitor, so the enumeration always continues. Monitors whose info
        /// cannot be read, or whose rectangles are invalid, are skipped silently.
        /// </summary>
        public static bool enumerate(IntPtr hmonitor, IntPtr hdc, ref RECT lprcMonitor, IntPtr dwData)
        {
            int ret = 0;   //do not stop iteration
            MONITOR_INFO_EX mie = MONITOR_INFO_EX.create();
            if (User32.GetMonitorInfo(hmonitor, ref mie))       //get monitor info
            {
                MonitorInfo mi = new MonitorInfo(mie);      //converting monitor info
                if (mi.HasValidRegion)                      //check validity
                    MonitorInfoContainer.get()?.Container?.setAt(mi.Device, mi);    //save to singleton
            }
            return ret == 0;    //since NO stop false on 0
        }

        public Dictionary<string, MonitorInfo> Container { get => _container; }
        public MonitorInfo Biggest { get => findBiggest(); }
        public MonitorInfo Smallest { get => findSmallest(); }

        /// <summary>
        /// The strict &lt; keeps the earlier entry on ties. With areas 100, 200 and 200 in
        /// iteration order, the first 200 is returned. An empty container gives null.
        /// </summary>
        MonitorInfo findBiggest()
        {
            MonitorInfo found = null;
            _container.forValues<string, MonitorInfo>(mi => found = found is not null ? (found.Rect.area() < mi.Rect.area() ? mi : found) : mi);
            return found;
        }
        /// <summary>
        /// The mirror of findBiggest: the strict &gt; keeps the earlier of equal smallest areas,
        /// and an empty container gives null.
        /// </summary>
        MonitorInfo findSmallest()
        {
            MonitorInfo found = null;
            _container.forValues<string, MonitorInfo>(mi => found = found is not null ? (found.Rect.area() > mi.Rect.area() ? mi : found) : mi);
            return found;
        }
    }

    // Gets the monitor area and the work area of the screen the given window is on.
    public class MonitorHelper : Singleton<MonitorHelper>
    {
        /// <summary>
        /// DEFAULTTONEAREST maps a window that is off every screen to the closest monitor. A null
        /// window gives false and empty rectangles, and true requires both converted rectangles to
        /// be valid.
        /// </summary>
        public static bool get(Window win, out RectF monitor, out RectF workRegion)
        {
            bool ret = false;
            monitor = new();
            workRegion = new();
            if (win is not null)
            {
                WindowInteropHelper wih = new WindowInteropHelper(win);
                MONITOR_INFO_EX mie = MONITOR_INFO_EX.create();
                IntPtr HMON = User32.MonitorFromWindow(wih.Handle, (int)MONITOR.DEFAULTTONEAREST);
                if (HMON != IntPtr.Zero)
                {
                    ret = User32.GetMonitorInfo(HMON, ref mie);
                    if (ret)
                    {
                        monitor = new(new Rect(mie.rcMonitor));                          //left top right bottom
                        workRegion = new(new Rect(mie.rcWork));
                        ret = monitor.Valid && workRegion.Valid;                         //should have valid values
                    }
                }
                Marshal.GetLastWin32Error();
            }
            return ret;
        }
    }
}

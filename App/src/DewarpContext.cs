/*
 * Wraps a fisheye dewarping engine (G2FishEye) and keeps, beside it, per-view pan/tilt/zoom state,
 * a pinned output buffer and screen rectangles for up to four sub-panes. Each operation with a
 * trailing locked flag hands its unlocked overload and that flag to _la.access, and the unlocked
 * overloads do the work. A frame goes through update(frame...), which sizes the buffer with
 * prepareBuffer and points the output planes into it. It then pushes filter, view, mount and both
 * pictures into the engine, writes the stored pane positions in and reads the engine's positions
 * back. The pane and position properties pick one of the three PTZ stores from the current _view,
 * and setting them changes only those stores until a later push reaches the engine.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using sdk;

namespace solnevo
{
    [ComVisible(false)]
    public class DewarpContext : DisposableBase
    {
        /// <summary>
        /// Pane indices: INVALID is returned when no pane applies, DEFAULT is the only pane used
        /// outside the quad view, and COUNT matches the four rectangles in _subPaneRects.
        /// </summary>
        public struct SUB_PANE
        {
            public const int INVALID = -1;
            public const int DEFAULT = 0;
            public const int COUNT = 4;
        }

        /// <summary>
        /// Step sizes for ePTZ moves; the wheel step is exactly one fifth of STEP_ePTZ (0.0624 / 5
        /// = 0.01248).
        /// </summary>
        public const float STEP_ePTZ_WHEEL = 0.01248f;
        public const float STEP_ePTZ = 0.0624f;


        /// <summary>
        /// Flags are stored as BOOL.TRUE / BOOL.FALSE integers and exposed as bool through Has, On,
        /// ePTZEnabled and UseAutoFlip.
        /// </summary>
        int _has;
        int _on;
        int _ePTZEnabled;

        /// <summary>
        /// Engine settings kept here and pushed to _ctx by update(frame...); setting the Mount,
        /// Format, View or Filter property alone does not reach the engine.
        /// </summary>
        int _mount;
        int _format;
        int _view;
        int _filter;

        /// <summary>
        /// Pinned output buffer from GCHandleManager; prepareBuffer sizes it, the output planes
        /// point into it, and onDisposingUnmanaged frees it.
        /// </summary>
        nint _buf;

        /// <summary>
        /// Stored positions per view: ePTZ and peripheral panorama keep one pane each, quad
        /// panorama keeps four.
        /// </summary>
        PTZ _eptzPTZ;
        PTZ _quadPTZ;
        PTZ _periPTZ;

        /// <summary>
        /// Screen rectangles for the sub-panes, filled by updatePaneRect and hit-tested by
        /// subPaneByPoint.
        /// </summary>
        RectF[] _subPaneRects;
        RectF _imageRect;
        RectF _alignedSize;

        int _useAutoFlip;
        AutoFlip _af;

        /// <summary>
        /// Input and output picture descriptors handed to the engine by reference in setPicture;
        /// update(frame...) rewrites their planes, strides and sizes on every call.
        /// </summary>
        G2FishEyePicture _in;
        G2FishEyePicture _out;
        G2FishEye _ctx;


        public DewarpContext()
        {
            init();
        }


        /// <summary>
        /// Creates fresh pictures, engine, auto-flip helper and PTZ stores, then applies defaults;
        /// reset(false) closes the new engine without reopening it, so On stays false until it is
        /// set.
        /// </summary>
        public void init()
        {
            _in = G2FishEyePicture.create();
            _out = G2FishEyePicture.create();
            _ctx = new G2FishEye();
            _af = new AutoFlip();
            _eptzPTZ = PTZ.create(1);
            _quadPTZ = PTZ.create(4);
            _periPTZ = PTZ.create(1);
            _subPaneRects = new RectF[] { new RectF(), new RectF(), new RectF(), new RectF() };
            _imageRect = new RectF();
            reset(false);
        }


        /// <summary>
        /// Resets the settings and reopens the engine through the locked path.
        /// </summary>
        public DewarpContext reset()
        {
            return reset(true, true);
        }


        public DewarpContext reset(bool open, bool locked)
        {
            return _la.access(true, this, reset, open, locked);
        }


        /// <summary>
        /// Restores default settings and clears every PTZ store and the auto-flip helper. The
        /// engine is closed first and is reopened only when open is true and the close succeeded.
        /// _on becomes false even when the engine is reopened, so On must be set again before
        /// update or render do anything.
        /// </summary>
        public DewarpContext reset(bool open)
        {
            _has = 0;
            _on = 0;
            _ePTZEnabled = 0;
            _format = G2FishEyeDefs.FourCC.I420;
            _useAutoFlip = BOOL.FALSE;
            _mount = G2FishEyeDefs.MOUNT_TYPE.FIXED_CETERMOUNT;
            _view = G2FishEyeDefs.VIEW_MODE.VIEW_ePTZ;
            _filter = G2FishEyeDefs.FISHEYE_FILTER.FILTER2;
            _eptzPTZ.reset();
            _quadPTZ.reset();
            _periPTZ.reset();
            if (_af != null) _af.reset();
            if ((object)_ctx != null && G2FishEyeDefs.STATUS.IS_NOT_ERROR(_ctx.close())) {
                if (open) _ctx.open();
            }
            return this;
        }


        public void clear(bool locked)
        {
            _la.access(true, clear, locked);
        }


        /// <summary>
        /// Resets both pictures, reapplies the defaults with the engine closed, then drops _ctx and
        /// _af. After this, On and the other methods that check _ctx no longer reach the engine.
        /// The buffer stays allocated until onDisposingUnmanaged.
        /// </summary>
        public void clear()
        {
            _in.reset();
            _out.reset();
            reset(false);
            _ctx = null;
            _af = null;
        }


        public int prepareBuffer(int w, int h, bool locked)
        {
            return _la.access(true, prepareBuffer, w, h, locked);
        }


        /// <summary>
        /// Returns the byte size needed for a w×h picture in the current format and makes _buf hold
        /// at least that much. It returns 0 without touching _buf when a dimension is not positive
        /// or the format is neither I420 nor ARGB.
        /// </summary>
        public int prepareBuffer(int w, int h)
        {
            int len = 0;
            if (w > 0 && h > 0) {
                if (_format == G2FishEyeDefs.FourCC.I420 || _format == G2FishEyeDefs.FourCC.ARGB) {
                    int c = 0;
                    if (_format == G2FishEyeDefs.FourCC.ARGB) c = G2FishEyeDefs.FourCC.COMP_ARGB;  //>> 3 bytes per pixel, no 4th component
                    len = Decoder.pictureBufLen(w, h, c);
                }
                else {
                    Profile.printScreen(LOG.LEVEL.ERR, "Invalid Pixel Format {0:D} in DewarpContext ", _format);
                }
                // An existing buffer is replaced when it is too small or at least four times the
                // need. With 4000 bytes allocated, len 1000 reallocates (4000 / 4 >= 1000) while
                // len 1001 keeps the buffer. If freeing fails, the old buffer is kept.
                if (len > 0) {
                    if (_buf != new nint()) {
                        long allocated = GCHandleManager.get().allocated_size(_buf);
                        if ((allocated < len || (allocated / 4 >= len))) {
                            if (GCHandleManager.get().free_allocation(ref _buf)) {
                                _buf = GCHandleManager.get().allocate_pinned(len);
                            }
                        }
                    }
                    else {
                        _buf = GCHandleManager.get().allocate_pinned(len);
                    }
                }
            }
            return len;
        }


        /// <summary>
        /// Fills the output buffer with black: 0x10 over the Y plane, 0x80 over the U and V planes
        /// and 0x00 elsewhere, byte by byte.
        /// </summary>
        public void resetPixels()
        {
            // Walks every allocated byte of _buf by absolute address and classifies it against the
            // plane pointers and strides of OutPic. It therefore relies on update(frame...) having
            // already pointed _out's planes into this buffer; the U and V spans are taken as half
            // the output height.
            if (_buf != new nint()) {
                Stopwatch w = new Stopwatch();
                w.Restart();
                ulong len = (ulong)GCHandleManager.get().allocated_size(_buf);
                ulong Yo, Ye, Yn, Uo, Ue, Un, Vo, Ve, Vn;
                Yo = (ulong)(long)OutPic.data(PIC_PLANE.Y);
                Ye = (ulong)OutPic.lineSize(PIC_PLANE.Y);
                Yn = (ulong)_out._height;
                Uo = (ulong)(long)OutPic.data(PIC_PLANE.U);
                Ue = (ulong)OutPic.lineSize(PIC_PLANE.U);
                Un = (ulong)(_out._height >> 1);
                Vo = (ulong)(long)OutPic.data(PIC_PLANE.v);
                Ve = (ulong)OutPic.lineSize(PIC_PLANE.v);
                Vn = (ulong)(_out._height >> 1);
                ulong Po = (ulong)(long)_buf;
                for (ulong i = 0; i < len; i++) {
                    ulong idx = Po + i;
                    byte v = 0;
                    // Bytes in the U and V planes take the neutral chroma value 0x80.
                    if (Uo > idx) {
                        // Below the start of the U plane, bytes inside the Y span (Y stride times
                        // output height) get 0x10 and all others get 0x00.
                        v = ((int)idx >= (int)Yo && (int)idx < (int)Yo + (long)Ye * (long)Yn) ? (byte)0x10 : (byte)0x00;
                    }
                    else if ((idx >= Uo && idx < Uo + Ue * Un) || (idx >= Vo && idx < Vo + Ve * Vn)) {
                        v = 0x80;
                    }
                    // Each byte is written separately through Marshal, so the time logged below
                    // grows with the whole allocation, not with the picture size.
                    Marshal.WriteByte((IntPtr)(long)idx, v);
                }
                w.Stop();
                Profile.printGeneral(LOG.LEVEL.INF, "resetPixels took {0} ms", w.ElapsedMilliseconds);
            }
        }


        /// <summary>
        /// Managed disposal tears down the engine and picture state through clear.
        /// </summary>
        override protected void onDisposingManaged(bool disposing)
        {
            clear();
        }


        /// <summary>
        /// Frees the pinned buffer when one is held.
        /// </summary>
        override protected void onDisposingUnmanaged(bool disposing)
        {
            if (_buf != new nint()) GCHandleManager.get().free_allocation(ref _buf);
        }


        public bool Has
        {
            get
            {
                return _has == BOOL.TRUE;
            }
            set
            {
                _has = value ? BOOL.TRUE : BOOL.FALSE;
            }
        }


        public bool On
        {
            get
            {
                return _on == BOOL.TRUE;
            }
            set
            {
                // The engine is opened or closed only when the value changes and _ctx exists, and
                // _on changes only if that call reports success, so a failed open leaves On false.
                int on = value ? BOOL.TRUE : BOOL.FALSE;
                if ((object)_ctx != null && _on != on) {
                    if (value) {
                        if (G2FishEyeDefs.STATUS.IS_NOT_ERROR(_ctx.open())) {
                            _on = on;
                        }
                    }
                    else {
                        if (G2FishEyeDefs.STATUS.IS_NOT_ERROR(_ctx.close())) {
                            _on = on;
                        }
                    }
                }
            }
        }


        public bool ePTZEnabled
        {
            get
            {
                return BOOL.IsTrue(_ePTZEnabled);
            }
            set
            {
                _ePTZEnabled = value ? BOOL.TRUE : BOOL.FALSE;
            }
        }


        /// <summary>
        /// Selected pane in the PTZ store of the current view; any view other than the three
        /// handled reads SUB_PANE.INVALID and ignores writes.
        /// </summary>
        public int SubPane
        {
            get
            {
                return subPane(_view);
            }
            set
            {
                setSubPane(_view, value);
            }
        }


        public int subPane(int view)
        {
            int pane = SUB_PANE.INVALID;
            if (view == VIEW.VE_EPTZ) {
                pane = _eptzPTZ.Selected;
            }
            else if (view == VIEW.QUAD_PANORAMA) {
                pane = _quadPTZ.Selected;
            }
            else if (view == VIEW.PERIPHERAL_PANORAMA) {
                pane = _periPTZ.Selected;
            }
            return pane;
        }


        public void setSubPane(int view, int value)
        {
            if (view == VIEW.VE_EPTZ) {
                _eptzPTZ.Selected = value;
            }
            else if (view == VIEW.QUAD_PANORAMA) {
                _quadPTZ.Selected = value;
            }
            else if (view == VIEW.PERIPHERAL_PANORAMA) {
                _periPTZ.Selected = value;
            }
        }


        /// <summary>
        /// Pane count of the current view's store; an unhandled view reads 0 and ignores writes.
        /// </summary>
        public int SubPaneCount
        {
            get
            {
                return subPaneCount(_view);
            }
            set
            {
                setSubPaneCount(_view, value);
            }
        }


        public int subPaneCount(int view)
        {
            int count = 0;
            if (view == VIEW.VE_EPTZ) {
                count = _eptzPTZ.PaneCount;
            }
            else if (view == VIEW.QUAD_PANORAMA) {
                count = _quadPTZ.PaneCount;
            }
            else if (view == VIEW.PERIPHERAL_PANORAMA) {
                count = _periPTZ.PaneCount;
            }
            return count;
        }


        public void setSubPaneCount(int view, int value)
        {
            if (view == VIEW.VE_EPTZ) {
                _eptzPTZ.PaneCount = value;
            }
            else if (view == VIEW.QUAD_PANORAMA) {
                _quadPTZ.PaneCount = value;
            }
            else if (view == VIEW.PERIPHERAL_PANORAMA) {
                _periPTZ.PaneCount = value;
            }
        }


        public bool UseAutoFlip
        {
            get
            {
                return _useAutoFlip == BOOL.TRUE;
            }
            set
            {
                _useAutoFlip = value ? BOOL.TRUE : BOOL.FALSE;
            }
        }


        /// <summary>
        /// The helper can be replaced or set to null from outside; reset resets it only when it is
        /// non-null.
        /// </summary>
        public AutoFlip AutoFlip
        {
            get
            {
                return _af;
            }
            set
            {
                _af = value;
            }
        }


        public int Mount
        {
            get
            {
                return _mount;
            }
            set
            {
                _mount = value;
            }
        }


        public int Format
        {
            get
            {
                return _format;
            }
            set
            {
                _format = value;
            }
        }


        public int View
        {
            get
            {
                return _view;
            }
            set
            {
                _view = value;
            }
        }


        public int Filter
        {
            get
            {
                return _filter;
            }
            set
            {
                _filter = value;
            }
        }


        /// <summary>
        /// Absolute position of the selected pane in the current view; the R-prefixed properties
        /// below do the same with relative coordinates.
        /// </summary>
        public float Pan
        {
            get
            {
                int pane = subPane(_view);
                return subPanePos(_view, pane, PTZ.TYPE.PAN, PTZ.COORD.ABSOLUTE);
            }
            set
            {
                int pane = subPane(_view);
                setSubPanePos(_view, pane, PTZ.TYPE.PAN, PTZ.COORD.ABSOLUTE, value);
            }
        }


        public float Tilt
        {
            get
            {
                int pane = subPane(_view);
                return subPanePos(_view, pane, PTZ.TYPE.TILT, PTZ.COORD.ABSOLUTE);
            }
            set
            {
                int pane = subPane(_view);
                setSubPanePos(_view, pane, PTZ.TYPE.TILT, PTZ.COORD.ABSOLUTE, value);
            }
        }


        public float Zoom
        {
            get
            {
                int pane = subPane(_view);
                return subPanePos(_view, pane, PTZ.TYPE.ZOOM, PTZ.COORD.ABSOLUTE);
            }
            set
            {
                int pane = subPane(_view);
                setSubPanePos(_view, pane, PTZ.TYPE.ZOOM, PTZ.COORD.ABSOLUTE, value);
            }
        }


        public float RPan
        {
            get
            {
                int pane = subPane(_view);
                return subPanePos(_view, pane, PTZ.TYPE.PAN, PTZ.COORD.RELATIVE);
            }
            set
            {
                int pane = subPane(_view);
                setSubPanePos(_view, pane, PTZ.TYPE.PAN, PTZ.COORD.RELATIVE, value);
            }
        }


        public float RTilt
        {
            get
            {
                int pane = subPane(_view);
                return subPanePos(_view, pane, PTZ.TYPE.TILT, PTZ.COORD.RELATIVE);
            }
            set
            {
                int pane = subPane(_view);
                setSubPanePos(_view, pane, PTZ.TYPE.TILT, PTZ.COORD.RELATIVE, value);
            }
        }


        public float RZoom
        {
            get
            {
                int pane = subPane(_view);
                return subPanePos(_view, pane, PTZ.TYPE.ZOOM, PTZ.COORD.RELATIVE);
            }
            set
            {
                int pane = subPane(_view);
                setSubPanePos(_view, pane, PTZ.TYPE.ZOOM, PTZ.COORD.RELATIVE, value);
            }
        }


        /// <summary>
        /// Reads one coordinate of one pane from the view's PTZ store and narrows it from double to
        /// float. An invalid type or coordinate kind throws ArgumentException before the view is
        /// checked, and an unhandled view yields 0.
        /// </summary>
        public float subPanePos(int view, int pane, int type, int coord)
        {
            if (!PTZ.validType(type) || !PTZ.validCoord(coord)) {
                throw new ArgumentException();
            }
            double pos = 0;
            if (view == VIEW.VE_EPTZ) {
                pos = _eptzPTZ.pos(pane, type, coord);
            }
            else if (view == VIEW.QUAD_PANORAMA) {
                pos = _quadPTZ.pos(pane, type, coord);
            }
            else if (view == VIEW.PERIPHERAL_PANORAMA) {
                pos = _periPTZ.pos(pane, type, coord);
            }
            return (float)pos;
        }


        /// <summary>
        /// Writes only into the view's PTZ store; the engine sees the value once setViewPosition or
        /// update pushes it. An invalid type or coordinate kind throws ArgumentException, and an
        /// unhandled view is ignored.
        /// </summary>
        public void setSubPanePos(int view, int pane, int type, int coord, double value)
        {
            if (!PTZ.validType(type) || !PTZ.validCoord(coord)) {
                throw new ArgumentException();
            }

            if (view == VIEW.VE_EPTZ) {
                _eptzPTZ.setPos(pane, type, coord, value);
            }
            else if (view == VIEW.QUAD_PANORAMA) {
                _quadPTZ.setPos(pane, type, coord, value);
            }
            else if (view == VIEW.PERIPHERAL_PANORAMA) {
                _periPTZ.setPos(pane, type, coord, value);
            }
        }


        public bool setDefault(bool locked)
        {
            return _la.access(true, setDefault, locked);
        }


        /// <summary>
        /// Stores ePTZ view and center mount and applies both to the engine without a refresh. It
        /// then moves the selected ePTZ pane to pan 0, tilt 0, zoom 180 with a refresh. The chain
        /// short-circuits, and the final move returns false while On is false.
        /// </summary>
        public bool setDefault()
        {
            _view = VIEW.VE_EPTZ;
            _mount = G2FishEyeDefs.MOUNT_TYPE.FIXED_CETERMOUNT;
            return (1 != 0
                       && setView(VIEW.VE_EPTZ, false)
                       && setMount(G2FishEyeDefs.MOUNT_TYPE.FIXED_CETERMOUNT, false)
                       && updateAbsolute(SubPane, 0, 0, 180)
            );
        }


        public void resetQuadViewPositionByMount(int mount, bool locked)
        {
            _la.access(true, resetQuadViewPositionByMount, mount, locked);
        }


        /// <summary>
        /// Only the quad store is reset here, whatever view is current.
        /// </summary>
        public void resetQuadViewPositionByMount(int mount)
        {
            _quadPTZ.resetByMount(mount);
        }


        public bool setViewPosition(int view, bool update, bool locked)
        {
            return _la.access(true, setViewPosition, view, update, locked);
        }


        /// <summary>
        /// Pushes each stored absolute pane position of the view into the engine with coordinate
        /// kind 1, as updateAbsolute uses, and stops at the first failure. The refresh runs only
        /// when every pane succeeded and update is true. A view with no panes returns false, as
        /// does a null _ctx.
        /// </summary>
        public bool setViewPosition(int view, bool update)
        {
            bool ret = false;
            if ((object)_ctx != null) {
                int count = subPaneCount(view);
                for (int i = 0; i < count; ++i) {
                    double p = subPanePos(view, i, PTZ.TYPE.PAN, PTZ.COORD.ABSOLUTE);
                    double t = subPanePos(view, i, PTZ.TYPE.TILT, PTZ.COORD.ABSOLUTE);
                    double z = subPanePos(view, i, PTZ.TYPE.ZOOM, PTZ.COORD.ABSOLUTE);
                    ret = G2FishEyeDefs.STATUS.IS_NOT_ERROR(_ctx.setPosition(i, ref p, ref t, ref z, 1));
                    if (!ret) {
                        break;
                    }
                }
                if (ret) {
                    if (update) {
                        ret = G2FishEyeDefs.STATUS.IS_NOT_ERROR(_ctx.update());
                    }
                }
            }
            return ret;
        }


        /// <summary>
        /// Logs the stored position of each pane in the current view at LOG.LEVEL.OFF.
        /// </summary>
        public void debugPrintViewPosition()
        {
            int count = subPaneCount(_view);
            for (int i = 0; i < count; ++i) {
                double p = subPanePos(_view, i, PTZ.TYPE.PAN, PTZ.COORD.ABSOLUTE);
                double t = subPanePos(_view, i, PTZ.TYPE.TILT, PTZ.COORD.ABSOLUTE);
                double z = subPanePos(_view, i, PTZ.TYPE.ZOOM, PTZ.COORD.ABSOLUTE);
                Profile.printGeneral(LOG.LEVEL.OFF, "view {0} / pane {1} / p {2} t {3} z {4}", _view, i, p, t, z);
            }
        }


        public bool setView(int view, bool update, bool locked)
        {
            return _la.access(true, setView, view, update, locked);
        }


        /// <summary>
        /// Returns false only when the engine accepted the view mode and the refresh then failed; a
        /// null _ctx or view -1 returns true without touching the engine.
        /// </summary>
        public bool setView(int view, bool update)
        {
            if ((object)_ctx != null && view != -1) {
                if (G2FishEyeDefs.STATUS.IS_NOT_ERROR(_ctx.setViewMode(view)) && update) {
                    return G2FishEyeDefs.STATUS.IS_NOT_ERROR(_ctx.update());
                }
            }
            return true;
        }


        public bool setMount(int mount, bool update, bool locked)
        {
            return _la.access(true, setMount, mount, update, locked);
        }


        /// <summary>
        /// Same result rule as setView: false only when the mount type was accepted and the refresh
        /// then failed.
        /// </summary>
        public bool setMount(int mount, bool update)
        {
            if (((object)_ctx != null && G2FishEyeDefs.STATUS.IS_NOT_ERROR(_ctx.setMountType(mount)) && update)) {
                return G2FishEyeDefs.STATUS.IS_NOT_ERROR(_ctx.update());
            }
            return true;
        }


        public bool setFilter(int filter, bool update, bool locked)
        {
            return _la.access(true, setFilter, filter, update, locked);
        }


        /// <summary>
        /// Same result rule as setView, applied to the filter.
        /// </summary>
        public bool setFilter(int filter, bool update)
        {
            if (((object)_ctx != null && G2FishEyeDefs.STATUS.IS_NOT_ERROR(_ctx.setFilter(filter)) && update)) {
                return G2FishEyeDefs.STATUS.IS_NOT_ERROR(_ctx.update());
            }
            return true;
        }


        /// <summary>
        /// Reads the engine's current position for a pane straight from _ctx, not from the PTZ
        /// stores.
        /// </summary>
        public bool position(int pane, ref double p, ref double t, ref double z)
        {
            return (object)_ctx != null && G2FishEyeDefs.STATUS.IS_NOT_ERROR(_ctx.getPosition(pane, ref p, ref t, ref z));
        }


        public bool fetchCurrentPos(int view, bool locked)
        {
            return _la.access(true, fetchCurrentPos, view, locked);
        }


        /// <summary>
        /// Copies the engine's positions for every pane of the given view into that view's PTZ
        /// store. If the engine is showing another view, it is switched to this one for the reads
        /// and switched back with a refresh afterwards.
        /// </summary>
        public bool fetchCurrentPos(int view)
        {
            bool ret = false;
            if ((object)_ctx != null) {
                int storedView = -1;
                if (G2FishEyeDefs.STATUS.IS_NOT_ERROR(_ctx.getViewMode(ref storedView))) {
                    // When the engine already shows the view, a mode of -1 counts as failure;
                    // otherwise the requested view must be valid and the switch must succeed.
                    if (storedView != view) {
                        if (view != SUB_PANE.INVALID && G2FishEyeDefs.STATUS.IS_NOT_ERROR(_ctx.setViewMode(view))) {
                            ret = true;
                        }
                    }
                    else if (storedView != SUB_PANE.INVALID) {
                        ret = true;
                    }
                }
                if (ret) {
                    long count = 0;
                    if (view == VIEW.VE_EPTZ) {
                        count = _eptzPTZ.PaneCount;
                    }
                    else if (view == VIEW.QUAD_PANORAMA) {
                        count = _quadPTZ.PaneCount;
                    }
                    else if (view == VIEW.PERIPHERAL_PANORAMA) {
                        count = _periPTZ.PaneCount;
                    }
                    // A view with no panes counts as failure. Each pane is read after its own
                    // refresh, and a pane whose refresh or read fails is skipped without clearing
                    // ret, so its stored position keeps its old value.
                    if (ret = (count > 0)) {
                        for (long i = 0; i < count; ++i) {
                            double p = 0f, t = 0f, z = 0f;
                            if (G2FishEyeDefs.STATUS.IS_NOT_ERROR(_ctx.update()) && G2FishEyeDefs.STATUS.IS_NOT_ERROR(_ctx.getPosition((int)i, ref p, ref t, ref z))) {
                                setSubPanePos(view, (int)i, PTZ.TYPE.PAN, PTZ.COORD.ABSOLUTE, p);
                                setSubPanePos(view, (int)i, PTZ.TYPE.TILT, PTZ.COORD.ABSOLUTE, t);
                                setSubPanePos(view, (int)i, PTZ.TYPE.ZOOM, PTZ.COORD.ABSOLUTE, z);
                            }
                        }
                    }
                    // Restores the engine's original view, and the result of this restore becomes
                    // the return value.
                    if (ret && storedView != view) {
                        if (storedView != SUB_PANE.INVALID) {
                            ret = G2FishEyeDefs.STATUS.IS_NOT_ERROR(_ctx.setViewMode(storedView))
                               && G2FishEyeDefs.STATUS.IS_NOT_ERROR(_ctx.update());
                        }
                    }
                }
            }
            return ret;
        }


        public bool update(FrameElement f, Picture pic, int dw, int dh, bool locked)
        {
            return _la.access(true, update, f, pic, dw, dh, locked);
        }


        /// <summary>
        /// Dewarps one frame into _buf at dw×dh. It needs On, a raw frame pointer, a picture and a
        /// usable buffer. It then rebuilds both descriptors, pushes filter, view, mount and
        /// pictures, refreshes, and writes the stored positions in and reads them back. Any failing
        /// step makes the result false and skips the rest.
        /// </summary>
        public bool update(FrameElement f, Picture pic, int dw, int dh)
        {
            bool ret = false;
            if (BOOL.IsTrue(_on)) {
                int len = prepareBuffer(dw, dh);
                if (f.RawFrameData != new nint() && pic != null && len > 0 && _buf != new nint()) {
                    ret = true;
                    // Both descriptors carry the frame's raw data as their signature.
                    _in._signature = _out._signature = f.RawFrameData;
                    _in._signatureLen = _out._signatureLen = (int)f.RawFrameDataLength;
                    _in._data [0] = pic.data(PIC_PLANE.Y);
                    _in._data [1] = pic.data(PIC_PLANE.U);
                    _in._data [2] = pic.data(PIC_PLANE.v);
                    _in._data [3] = pic.data(PIC_PLANE.A);
                    _in._lineSize [0] = (int)pic.lineSize(PIC_PLANE.Y);
                    _in._lineSize [1] = (int)pic.lineSize(PIC_PLANE.U);
                    _in._lineSize [2] = (int)pic.lineSize(PIC_PLANE.v);
                    _in._lineSize [3] = (int)pic.lineSize(PIC_PLANE.A);
                    _in._width = f.Width;
                    _in._height = f.Height;
                    _out._width = dw;
                    _out._height = dh;
                    // I420 planes are laid out back to back. With lu = len / 3 / dh, Y uses stride
                    // 2·lu for dh rows, then U and V use stride lu for dh / 2 rows each. For
                    // example, len 3000 and dh 10 give lu 100, Y stride 200, U at _buf + 2000 and
                    // V at _buf + 2500.
                    if (_format == G2FishEyeDefs.FourCC.I420) {
                        int ly = dh;
                        int lu = len / 3 / dh;
                        int lv = dh / 2;
                        _out._lineSize [0] = lu * 2;
                        _out._lineSize [1] = lu;
                        _out._lineSize [2] = lu;
                        _out._lineSize [3] = 0;
                        _out._data [0] = _buf;
                        _out._data [1] = _out._data [0] + (_out._lineSize [0] * ly);
                        _out._data [2] = _out._data [1] + (_out._lineSize [1] * lv);
                        _out._data [3] = new nint();
                    }
                    else if (_format == G2FishEyeDefs.FourCC.ARGB) {
                        _out._data [0] = _buf;
                        _out._data [1] = _out._data [2] = _out._data [3] = new nint();
                        // ARGB is a single packed plane, so its line size is one row of the
                        // buffer.
                        _out._lineSize [0] = len / dh;
                        _out._lineSize [1] = _out._lineSize [2] = _out._lineSize [3] = 0;
                    }
                    else {
                        ret = false;
                    }
                    if (ret) {
                        ret = ret && G2FishEyeDefs.STATUS.IS_NOT_ERROR(_ctx.setFilter(_filter));
                        ret = ret && G2FishEyeDefs.STATUS.IS_NOT_ERROR(_ctx.setViewMode(_view));
                        ret = ret && G2FishEyeDefs.STATUS.IS_NOT_ERROR(_ctx.setMountType(_mount));
                        ret = ret && G2FishEyeDefs.STATUS.IS_NOT_ERROR(_ctx.setPicture(ref _in, ref _out, _format));
                        ret = ret && G2FishEyeDefs.STATUS.IS_NOT_ERROR(_ctx.update());
                        if (ret) {
                            // setViewPosition is called with update true and locked false;
                            // fetchCurrentPos then copies the engine's resulting positions back
                            // into the stores.
                            ret = setViewPosition(_view, true, false) && fetchCurrentPos(_view);
                        }
                    }
                }
            }
            return ret;
        }


        /// <summary>
        /// Moves one pane of the current view in the engine; coord is the engine's coordinate kind,
        /// 1 from updateAbsolute and 2 from updateRelative. On success the engine's resulting
        /// absolute position is written back both to the ref arguments and to the PTZ store. It
        /// returns false while On is false.
        /// </summary>
        public bool update(int pane, ref double pan, ref double tilt, ref double zoom, int coord)
        {
            bool ret = false;
            if (BOOL.IsTrue(_on)) {
                ret  = G2FishEyeDefs.STATUS.IS_NOT_ERROR(_ctx.setViewMode(_view));
                ret = ret && G2FishEyeDefs.STATUS.IS_NOT_ERROR(_ctx.setPosition(pane, ref pan, ref tilt, ref zoom, coord));
                ret = ret && G2FishEyeDefs.STATUS.IS_NOT_ERROR(_ctx.update());
                ret = ret && G2FishEyeDefs.STATUS.IS_NOT_ERROR(_ctx.getPosition(pane, ref pan, ref tilt, ref zoom));
                if (ret) {
                    setSubPanePos(_view, pane, PTZ.TYPE.PAN, PTZ.COORD.ABSOLUTE, pan);
                    setSubPanePos(_view, pane, PTZ.TYPE.TILT, PTZ.COORD.ABSOLUTE, tilt);
                    setSubPanePos(_view, pane, PTZ.TYPE.ZOOM, PTZ.COORD.ABSOLUTE, zoom);
                }
            }
            return ret;
        }


        public bool updateAbsolute(int pane, double pan, double tilt, double zoom, bool locked)
        {
            return _la.access(true, updateAbsolute, pane, pan, tilt, zoom, locked);
        }


        public bool updateAbsolute(int pane, double pan, double tilt, double zoom)
        {
            return update(pane, ref pan, ref tilt, ref zoom, 1);
        }


        public bool updateRelative(int pane, double pan, double tilt, double zoom, bool locked)
        {
            return _la.access(true, updateRelative, pane, pan, tilt, zoom, locked);
        }


        public bool updateRelative(int pane, double pan, double tilt, double zoom)
        {
            return update(pane, ref pan, ref tilt, ref zoom, 2);
        }


        /// <summary>
        /// False when the context is off, when _ctx is null, or when the engine reports an error.
        /// </summary>
        public bool render(bool update)
        {
            return BOOL.IsTrue(_on) && (object)_ctx != null && G2FishEyeDefs.STATUS.IS_NOT_ERROR(_ctx.render(update));
        }


        /// <summary>
        /// Stores the image rectangle and splits it into pane rectangles; a null or invalid
        /// rectangle changes nothing. Outside the quad view only pane 0 is set. In the quad view
        /// the rectangle is cut 2×2 as top-left, top-right, bottom-left, bottom-right, so for left
        /// 0, top 0, width 100, height 60, pane 1 spans x 50–100 and y 0–30.
        /// </summary>
        public void updatePaneRect(RectF imageRect)
        {
            if (imageRect != null && imageRect.Valid && _subPaneRects != null && _subPaneRects.Length == 4) {
                _imageRect = imageRect;
                if (_view != G2FishEyeDefs.VIEW_MODE.VIEW_QUAD) {
                    _subPaneRects [0] = imageRect;
                }
                else {
                    float halfWidth = imageRect.Width / 2.0f;
                    float halfHeight = imageRect.Height / 2.0f;
                    _subPaneRects [0] = new RectF(imageRect.Left, imageRect.Top
                        , imageRect.Left + halfWidth, imageRect.Top + halfHeight);
                    _subPaneRects [1] = new RectF(imageRect.Left + halfWidth, imageRect.Top
                        , imageRect.Left + halfWidth + halfWidth, imageRect.Top + halfHeight);
                    _subPaneRects [2] = new RectF(imageRect.Left, imageRect.Top + halfHeight
                        , imageRect.Left + halfWidth, imageRect.Top + halfHeight + halfHeight);
                    _subPaneRects [3] = new RectF(imageRect.Left + halfWidth, imageRect.Top + halfHeight
                        , imageRect.Left + halfWidth + halfWidth, imageRect.Top + halfHeight + halfHeight);
                }
            }
        }


        /// <summary>
        /// Outside the quad view only pane 0 is tested. In the quad view the first matching
        /// rectangle in index order wins, and a miss gives SUB_PANE.INVALID.
        /// </summary>
        public int subPaneByPoint(PointF pt)
        {
            int pane = SUB_PANE.INVALID;
            if (_view != G2FishEyeDefs.VIEW_MODE.VIEW_QUAD) {
                if (_subPaneRects [SUB_PANE.DEFAULT].pointInRect(pt)) {
                    pane = SUB_PANE.DEFAULT;
                }
            }
            else {
                for (int i = 0; i < _subPaneRects.Length; ++i) {
                    if (_subPaneRects [i].pointInRect(pt)) {
                        pane = i;
                        break;
                    }
                }
            }
            return pane;
        }


        public Size dewarpedImageSize(FrameElement f)
        {
            return dewarpedImageSize(f, _mount, _view);
        }


        /// <summary>
        /// Output size is twice each fisheye radius, except that a wall mount in cylinder view uses
        /// a single radius for the height. Radii 800 and 600 give 1600×1200, or 1600×600 for a wall
        /// mount in cylinder view. Missing fisheye info or a non-positive radius yields an empty
        /// Size.
        /// </summary>
        public static Size dewarpedImageSize(FrameElement f, long mount, long view)
        {
            Size s = new Size();
            if ((object)f != null && f.FishEyeInfo.Has && f.FishEyeInfo.RadiusX > 0 && f.FishEyeInfo.RadiusY > 0) {
                int w = 0, h = 0;
                if (mount == G2FishEyeDefs.MOUNT_TYPE.FIXED_WALLMOUNT && view == G2FishEyeDefs.VIEW_MODE.VIEW_CYLINDER) {
                    w = (int)f.FishEyeInfo.RadiusX * 2;
                    h = (int)f.FishEyeInfo.RadiusY;
                }
                else {
                    w = (int)f.FishEyeInfo.RadiusX * 2;
                    h = (int)f.FishEyeInfo.RadiusY * 2;
                }
                s = new Size(w, h);
            }
            return s;
        }


        /// <summary>
        /// Each read builds a new Picture over the descriptor's current plane pointers and strides.
        /// </summary>
        public Picture InPic
        {
            get
            {
                return new Picture(_in._data, _in._lineSize);
            }
        }


        public Picture OutPic
        {
            get
            {
                return new Picture(_out._data, _out._lineSize);
            }
        }


        public RectF ImageRect
        {
            get
            {
                return _imageRect;
            }
        }


        /// <summary>
        /// Replaces the pointer directly without freeing the previous allocation; the new pointer
        /// is what prepareBuffer resizes and disposal frees.
        /// </summary>
        public nint Buffer
        {
            get
            {
                return _buf;
            }
            set
            {
                _buf = value;
            }
        }


        public RectF[] SubPaneRects
        {
            get
            {
                return _subPaneRects;
            }
        }
    };
}

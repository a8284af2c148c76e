/*
 * Hosts up to 64 camera panes on one WPF Image, drawing them through a Direct3D 9 painter and
 * routing mouse, context-menu and resize events to them. Construction runs a chain of initializers
 * in which each step runs only if the previous one succeeded, and then lays out and renders the
 * panes. Cameras reach panes through _hostCameraMap, setPanesByLayout gives each pane its
 * rectangle and visibility, and renderCameraPanes draws them. Mouse events go to the pane under
 * the cursor or to the selected pane, and menu events go to the selected pane. When the painter
 * rebuilds its device, rebuildScreen tears down and recreates textures and fonts under the screen
 * lock and then redraws the layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using sdk;
using Size = System.Windows.Size;
using Rect = System.Windows.Rect;
using Point = System.Windows.Point;
using Image = System.Windows.Controls.Image;
using TimeSpan = System.TimeSpan;

namespace solnevo {
    /// <summary>
    /// Disposal reaches finalize through onDisposingManaged, which releases the actuator, panes,
    /// buffer controller, painter, event handlers, context menus and profile timer. The
    /// screen-level lock used by setChannelPaneMap and rebuildScreen is the Lock member inherited
    /// from the base class.
    /// </summary>
    public class ScreenPane : sdk.DisposableBase {
        /// <summary>
        /// Replaced by reset and setChannelPaneMap, and swapped to null by finalizeCameraPanes. The
        /// title and status loops skip all work while it is null.
        /// </summary>
        protected sdk.ChannelSet          _channels = new sdk.ChannelSet();                 // Enabled Channels
        /// <summary>
        /// Upper bound for validPaneIndex. It matches the 64 panes that reset builds, so every
        /// index that passes the check has a pane in _panes.
        /// </summary>
        protected int                     _maxPaneCount = 64;                               // Maximum # of Camera Panes
        protected Dictionary<int, CameraPane>  _panes = new Dictionary<int, CameraPane>();
        /// <summary>
        /// Maps host camera number to pane index. setChannelPaneMap rebuilds it, and paneIndex and
        /// paneByHostCamera read it. A missing camera resolves to index -1 and so to no pane.
        /// </summary>
        protected Dictionary<int, int> _hostCameraMap = new Dictionary<int, int>();         // Camera<->Pane Index
        /// <summary>
        /// Filled by setHostCameraDesc. It is read when panes are remapped and by setPaneTitle. An
        /// empty map makes panes fall back to the default "CAM" titles.
        /// </summary>
        protected Dictionary<int, string> _cameraTitleMap = new Dictionary<int, string>();  // Camera<->Camera Title
        /// <summary>
        /// Stays -1 until reset sets it to 0. setSelectedPane changes it with an interlocked
        /// compare. The context-menu handlers read it to decide which pane receives menu events.
        /// </summary>
        protected int                     _selectedIndex = -1;
        /// <summary>
        /// Starts as layout 0 and is replaced by reset and setLayout. reset only installs a layout
        /// whose Valid flag is set; setLayout installs any id other than -1.
        /// </summary>
        protected ScreenLayout            _layout = new ScreenLayout(id:0);
        private Image                     _owner;
        /// <summary>
        /// Taken once at construction from the visual tree. Most later code reads owner.Parent
        /// again instead of using this field.
        /// </summary>
        private Grid                      _ownerParent;
        protected Actuator                _actuator;
        protected ClipBufferController _clipBufferController;
        /// <summary>
        /// These lookups are only stored and exposed through properties here; the panes or other
        /// callers read them.
        /// </summary>
        protected Func<int, List<sdk.RectF>> _fnPrivacyZoneLookUp;
        protected Func<List<sdk.RectF>>   _fnDetectedMasksLookUp;
        protected Func<sdk.OSDWaterMark> _fnOSDWatermarkLookUp;
        protected Func<sdk.OSDWaterMark> _fnServiceOSDWatermarkLookUp;
        protected Func<Canvas> _fnGetOSDCanvas;
        /// <summary>
        /// An int holding a bool, read and written through the toBool and set extensions like the
        /// other int-backed flags in this class.
        /// </summary>
        protected int _displayMosaic;
        public    ContextMenu _contextMenu;
        public    ContextMenu _dewarpMenu;

        /// <summary>
        /// The mask and timeline callbacks are copied into every pane when set, and new panes get
        /// the current values in createCameraPane.
        /// </summary>
        private Func<PrivacyObject, sdk.IndexRange, bool> _fnRemoveMasks;
        private Func<PrivacyObject, sdk.IndexRange, PrivacyMask, bool> _fnAddMasks;
        private Func<PrivacyObject, bool> _fnUpdateTimeLine;
        private Action<bool> _fnSubscribeRenderingEvent;
        private Action _fnOnDeveloperModeToggle;
        private Func<Cursor> _fnGetMouseCursor;
        private Action<Cursor> _fnSetMouseCursor;

        // Mouse Event Handling
        private CameraPane _mouseOverPane;

        // Resize Event Handling
        private int _useResizeTrigger;
        /// <summary>
        /// Created only when UseResizeTrigger is already true when initializeResizeEventHandler
        /// runs. Otherwise it stays null and size changes resize at once.
        /// </summary>
        private DispatcherTimer _resizeTrigger;

        /// <summary>
        /// Read and written with Interlocked through the DisplayCovert property. When false,
        /// renderCameraPaneImpl draws a status over panes in Covert or CoverUp state.
        /// </summary>
        private int _displayCovert;

        // Mapping from camera to covert flag
        private int _initialTimerCall = 1;
        /// <summary>
        /// Replaced as a whole by setHostCameraCovertStatus. setPaneStatus needs an entry here and
        /// in _statusMap before it changes a pane's status.
        /// </summary>
        private Dictionary<int, int> _covertMap = new Dictionary<int, int>();
        /// <summary>
        /// Replaced by setHostCameraStatus. A null or empty map makes setPaneStatus set every
        /// queried pane to Normal.
        /// </summary>
        private Dictionary<int, int> _statusMap = new Dictionary<int, int>();
        /// <summary>
        /// Replaced together with _ptzFunctionMap by setPanesPTZ. setPanePTZ also reads both maps
        /// when a pane is remapped.
        /// </summary>
        private Dictionary<int, sbyte> _ptzStatusMap = new Dictionary<int, sbyte>();
        private Dictionary<int, uint> _ptzFunctionMap = new Dictionary<int, uint>();

        // Texture (Graphic Resource) Map
        protected Dictionary<RES_IMAGE, int> _resTexMap;

        // Font (String Resource) Map
        protected Dictionary<RES_FONT, PainterD3D9.FONT> _resFontMap;

        /// <summary>
        /// Created by initializePainter and passed to every CameraPane that createCameraPane
        /// builds, so the panes and the screen draw into the same painter.
        /// </summary>
        protected PainterD3D9 _painter;
        protected Action _fnOnOutOfMemory;
        /// <summary>
        /// Elapsed is raised on a thread-pool thread, so its handler takes the screen lock before
        /// it touches pane profiles.
        /// </summary>
        protected System.Timers.Timer _perfTimer;

        /// <summary>
        /// A one-shot slot: reserveRenderingOnComposition fills it only while it is empty, and
        /// invalidate takes it before staging the back buffer.
        /// </summary>
        protected Func<bool> _fnReservedRendering;

        /// <summary>
        /// A failed initialization is only logged. The object is still constructed, so callers see
        /// the failure through state such as a null Painter or Actuator, or false results from
        /// later calls.
        /// </summary>
        public ScreenPane(Image owner, Action fnOnOutOfMemory = null) {
            _owner = owner;
            _ownerParent = (owner != null) ? VisualTreeHelper.GetParent(owner) as Grid : null;
            _fnOnOutOfMemory = fnOnOutOfMemory;
            if (!initialize(owner)) {
                sdk.Profile.printScreen(-1, "ScreenPane.initialize from constructor failed");
            }
        }

        /// <summary>
        /// The order matters: createCameraPane passes _painter and _actuator to each pane, so both
        /// must exist before initializeCameraPanes. Event handlers and menus are attached after the
        /// panes they route to.
        /// </summary>
        protected bool initialize(Image owner) {
            bool ret = initializeActuator(this);
            if (ret) ret = initializePainter(owner);
            if (ret) ret = initializeBufferController();
            if (ret) ret = initializeCameraPanes(owner);
            if (ret) ret = initializeLive();
            if (ret) ret = initializeEventHandler(owner);
            if (ret) ret = initializeContextMenu(owner);
            // The profile timer starts at once when developer mode is already on.
            if (ret) ret = initializeProfile(Singleton<Preference>.get().Screen.DeveloperMode);
            if(ret) {
                if (owner != null) {
                    Grid parent = owner.Parent as Grid;
                    PainterD3D9 renderer = _painter;
                    if ((parent != null) && (renderer != null)) {
                        // The back-buffer flags are set before the first layout pass, which runs
                        // refreshLayout at the parent Grid's current render size.
                        renderer.BackBufferUpdated = false;
                        renderer.BackBufferStaged = true;
                        ret = refreshLayout(parent.RenderSize.toSDKSize());
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Teardown runs roughly in reverse: the actuator goes first, then the panes built on it
        /// and on the painter. _owner is cleared last because finalizeEventHandler and
        /// finalizeContextMenu still use it.
        /// </summary>
        protected void finalize() {
            finalizeActuator();
            finalizeCameraPanes();
            finalizeBufferController();
            finalizePainter();
            finalizeLive();
            finalizeEventHandler(_owner);
            finalizeContextMenu();
            finalizeProfile();
            _owner = null;
        }

        protected override void onDisposingManaged(bool disposing) {
            finalize();
        }

        protected override void onDisposingUnmanaged(bool disposing) { }

        public Image Owner {
            get => _owner;
        }
        public Grid OwnerParent {
            get => _ownerParent;
        }
        /// <summary>
        /// Returns true whenever the Actuator constructor does not throw, since new never yields
        /// null.
        /// </summary>
        protected bool initializeActuator(ScreenPane screen) {
            _actuator = new Actuator(screen);
            return _actuator != null;
        }
        protected void finalizeActuator() {
            // Swapping the field to null makes a second finalize skip the Dispose call.
            Interlocked.Exchange(ref _actuator, null)?.Dispose();
        }

        /// <summary>
        /// Returns this so calls can be chained; with no actuator the call does nothing.
        /// </summary>
        public ScreenPane proceed(Action onProceed = null) {
            _actuator?.proceed(onProceed);
            return this;
        }

        public ScreenPane push(sdk.FrameElement frame) {
            _actuator?.pushFrame(frame);
            return this;
        }
        public Actuator Actuator => _actuator;

        public bool Paused => _actuator?.Paused ?? false;

        public sdk.FrameElement LastFrameDrawn => _actuator?.LastFrameDrawn;
        /// <summary>
        /// Reads the newest element of the actuator's frame buffer, passing locked: true, and
        /// yields null when there is no actuator.
        /// </summary>
        public sdk.FrameElement LastFrame => _actuator?.FrameBuffer.last(locked: true);


        protected bool initializeBufferController() {
            // The controller is enabled as soon as it is created.
            _clipBufferController = new ClipBufferController(this) { Enabled = true };
            return _clipBufferController != null;
        }
        protected void finalizeBufferController() => Reference.nullify(ref _clipBufferController).reset(true);

        public ClipBufferController ClipBufferController => _clipBufferController;

        /// <summary>
        /// The first reset uses layout 0 and no channel set, so no camera is mapped to any pane
        /// until setChannelPaneMap is called with channels.
        /// </summary>
        protected bool initializeCameraPanes(Image owner) {
            return reset(owner,0,null,render:true);
        }
        protected void finalizeCameraPanes() {
            // Each collection is swapped to null before it is cleared, so later calls that check
            // for null skip it. Pane disposal goes through the dictionary while it is still
            // assigned.
            Interlocked.Exchange(ref _channels, null)?.Clear();
            if (_panes != null) {
                foreach (CameraPane pane in _panes.Values)
                    pane.Dispose();
                _panes = null;
            }
            Interlocked.Exchange(ref _hostCameraMap, null)?.Clear();
        }
        /// <summary>
        /// Returns false when owner is null, the layout is invalid, the channel map fails, or the
        /// owner's parent is not a Grid. In that last case the panes and channels have already been
        /// replaced but no layout is applied.
        /// </summary>
        public bool reset(Image owner, int layoutId, sdk.ChannelSet chs, bool render = true) {
            bool ret = false;
            ScreenLayout layout = new ScreenLayout(layoutId);
            if ((owner != null) && layout.Valid) {
                _layout = layout;
                // Always builds 64 panes keyed 0..63, whatever the layout's pane count; layouts
                // only toggle Visible on them, so pane(idx) never misses for a valid index.
                _panes = new List<int>().addRange(0, 63).transform(e => createCameraPane(e), new Dictionary<int, CameraPane>());
                _channels = chs;
                _selectedIndex = 0;
                if (setChannelPaneMap(_channels)) {
                    Grid parent = owner.Parent as Grid;
                    if(parent!=null) {
                        // The parent's actual size is floored to whole pixels before layout, so
                        // 1920.6 wide becomes 1920.
                        int w = parent.ActualWidth.floor().toInt32();
                        int h = parent.ActualHeight.floor().toInt32();
                        if ((ret = resetLayout(w, h, render:render))==false)
                            sdk.Profile.printScreen(-1, "ScreenPane.resetLayout Failed");
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Each pane receives the screen's current mask and timeline callbacks. Later calls to the
        /// setters push new values into panes that already exist.
        /// </summary>
        protected CameraPane createCameraPane(int index) {
            return new CameraPane(this, _painter, _actuator, index) {
                FnRemoveMasks = FnRemoveMasks,
                FnAddMasks    = FnAddMasks,
                FnUpdateTimeLine = FnUpdateTimeLine,
            };
        }
        /// <summary>
        /// Applies the current _layout at w by h. With render true it then draws all panes through
        /// the locked render path, and the result is false if either step fails.
        /// </summary>
        public bool resetLayout(int w,int h,bool render=true) {
            bool ret = false;
            if(_panes != null) {
                if((ret = setPanesByLayout(w, h, _layout, _panes)) == true) {
                    if(render)  ret = renderCameraPanes(locked: true);
                }
            }
            return ret;
        }
        /// <summary>
        /// Valid indices are checked against _maxPaneCount, which is 64.
        /// </summary>
        public bool validPaneIndex(int index) {
            return sdk.INDEX.valid(index, _maxPaneCount);
        }
        /// <summary>
        /// Returns null for an invalid index instead of throwing.
        /// </summary>
        public CameraPane pane(int idx) {
            CameraPane ret = null;
            if (validPaneIndex(idx))
                ret = _panes[idx];
            return ret;
        }
        /// <summary>
        /// A camera that is not in _hostCameraMap gives index -1, which fails validPaneIndex, so
        /// the result is null.
        /// </summary>
        public CameraPane paneByHostCamera(int camera) {
            CameraPane ret = null;
            int idx = paneIndex(camera);
            if (validPaneIndex(idx))
                ret = _panes[idx];
            return ret;
        }
        public int paneIndex(int hostcamera) {
            int ret = -1;
            if (_hostCameraMap.ContainsKey(hostcamera))
                ret = _hostCameraMap[hostcamera];
            return ret;
        }
        /// <summary>
        /// The new layout object is installed even when lid equals the current id, but panes are
        /// only recomputed when the id changed or resetPanes is true. The result is true for any
        /// lid other than -1, whatever the layout or render outcome. For example, setLayout(4)
        /// while layout 4 is shown replaces _layout and returns true without touching the panes.
        /// </summary>
        public bool setLayout(int lid, bool resetPanes = false, bool render = true) {
            bool ret = lid != -1;
            if (ret) {
                int oid = _layout.ID;
                _layout = new ScreenLayout(lid);
                if ((oid != lid) || resetPanes) {
                    if (_owner != null) {
                        // This sizes from the owner Image, while reset and refreshCurrentLayout
                        // size from the parent Grid.
                        int w = System.Math.Floor(_owner.ActualWidth).toInt32();
                        int h = System.Math.Floor(_owner.ActualHeight).toInt32();
                        if (setPanesByLayout(w,h)) {
                            if (render) 
                            renderCameraPanes(true);
                        }
                    }
                }
            }
            return ret;
        }
        public bool setChannelPaneMap(sdk.ChannelSet chs) {
            return setChannelPaneMap(chs, null);
        }

        /// <summary>
        /// With no mapping, cameras go to panes in the order the channel set yields them: camera
        /// hcs[0] to pane 0, hcs[1] to pane 1, and so on. With a mapping, entries whose camera is
        /// not in chs or whose pane index is out of range are dropped.
        /// </summary>
        public bool setChannelPaneMap(sdk.ChannelSet chs, Dictionary<int,int> mapping) {
            // The whole remap runs under the screen lock. The result is false only when
            // _hostCameraMap is null, which happens after finalize.
            bool ret;
            using (Lock.guard(true, null)) {
                if (ret = _hostCameraMap != null) {
                    _channels = chs;
                    _hostCameraMap.Clear();
                    if (chs != null) {
                        if (mapping == null) {
                            // The explicit cast turns the channel set into an int array, and the
                            // array's order decides which pane each camera gets.
                            int[] hcs = (int[])chs;
                            if (hcs != null) {
                                for (int i = 0; i < hcs.Length; i++) {
                                    // Dictionary.Add throws on a duplicate key, so the channel set
                                    // must not yield the same camera twice.
                                    _hostCameraMap.Add(hcs[i], i);
                                }
                            }
                        }
                        else {
                            foreach (KeyValuePair<int, int> kv in mapping) {
                                if (chs.Contains(kv.Key) && validPaneIndex(kv.Value)) {
                                    // Add also throws if the mapping names a camera twice, but
                                    // that cannot happen because the mapping is itself a
                                    // dictionary. Two cameras may map to the same pane; only the
                                    // first found by First() below is shown.
                                    _hostCameraMap.Add(kv.Key, kv.Value);
                                }
                            }
                        }
                    }

                    // This is a live view over the map, so Contains is a linear scan per pane.
                    // That is fine for at most 64 panes.
                    Dictionary<int, int>.ValueCollection indices = _hostCameraMap.Values; 
                    // The loop reads _panes by integer key 0 to Count-1, which depends on reset
                    // having built contiguous keys starting at 0.
                    for (int pidx = 0; pidx < _panes.Count; pidx++) {
                        CameraPane pane = _panes[pidx];
                        if (pane != null) {
                            using (pane.Lock.guard(true, null)) {
                                // Lock order is the ScreenPane lock, then the pane lock, then the
                                // painter lock. setPanesByLayout takes the pane lock and then the
                                // painter lock in the same order, so keep this order to avoid
                                // deadlock.
                                using (_painter.Lock.guard(true, null)) {
                                    // The pane's previous frame is dropped so that it does not
                                    // keep showing a frame from the camera it was mapped to
                                    // before.
                                    pane.LastFrame = null;
                                    if (indices.Contains(pidx)) {
                                        int ch = _hostCameraMap.First(kv => kv.Value == pidx).Key;
                                        // Only non-negative camera numbers are assigned to a pane.
                                        if (ch > -1) {
                                            pane.HostCamera = ch;
                                            string camera_title = "";
                                            if(_cameraTitleMap != null && _cameraTitleMap.ContainsKey(ch)) {
                                                string title;
                                                if(_cameraTitleMap.TryGetValue(ch, out title)) {
                                                    camera_title = title;
                                                }
                                            }
                                            // Camera numbers are zero-based internally and
                                            // one-based on screen, so camera 0 gets the default
                                            // title "CAM1".
                                            pane.Title = (string.IsNullOrEmpty(camera_title))? "CAM" + string.Format("{0:D}", ch + 1) : camera_title;
                                            // The PTZ flags are refreshed for the newly mapped
                                            // camera from the maps last passed to setPanesPTZ.
                                            setPanePTZ(pane);
                                        }
                                    }
                                    else {
                                        // Unmapped panes get camera -1 and an empty title, which
                                        // makes paneByHostCamera and selectedPaneCamera treat them
                                        // as holding no camera.
                                        pane.HostCamera = -1;
                                        pane.Title = "";
                                    }
                                    // An empty LastCalcSize stops setPanesByLayout from
                                    // recomputing ImageRect until a new frame sets it again.
                                    pane.LastCalcSize = new Size(0, 0);
                                    // The selection flag is reset to pane 0, matching
                                    // _selectedIndex = 0 set in reset().
                                    pane.Selected = (pidx == 0);
                                    // Dewarp state and the decoding thread count are reset on
                                    // every remap, whether or not the pane's camera changed.
                                    pane.Dewarp.reset();
                                    pane.DecodingThreadCount = 1;
                                }
                            }
                        }
                    }
                }
            }
            return ret;
        }
        public bool renderCameraPanes(bool locked = false) {
            return _la.access(renderCameraPanes, locked);
        }
        /// <summary>
        /// When paused, the painter's texture is first filled with the preference background color
        /// and each pane then redraws its last image. The result is the layout's Valid flag, not
        /// the per-pane render results. Each pane is drawn while holding its own lock.
        /// </summary>
        public bool renderCameraPanes() {
            bool ret = false;
            bool paused = _actuator.Paused;
            if (paused) {
                // Reset back-buffer: fill background color
                sdk.Color backColor = Singleton<Preference>.get().Screen.PaneBackgroundColor;
                _painter.clearTexture(backColor);
            }

            // Every pane, including hidden ones, is passed to renderCameraPaneImpl, which decides
            // from the pause state and Visible flag whether to draw anything.
            if (ret = _layout.Valid) {
                foreach (var item in _panes) {
                    CameraPane pane = item.Value;
                    using (pane.Lock.guard(true, null)) {
                        if (renderCameraPaneImpl(pane, paused)) {
                           sdk.Profile.printScreen(3, "rendered from ScreePane");
                        }
                    }
                }
            }
            return ret;
        }

        public bool renderSelectedCameraPane(bool locked = false) {
            return _la.access(renderSelectedCameraPane, locked);
        }
        public bool renderSelectedCameraPane() {
            bool ret = false;
            CameraPane cam = selectedPane();
            if(cam!=null) {
                bool paused = _actuator.Paused;
                ret = renderCameraPaneImpl(cam, paused);
            }
            return ret;
        }
        /// <summary>
        /// While paused the last image is redrawn even for hidden panes. When not paused, a hidden
        /// pane draws nothing and the result is false. A visible pane with a sized image redraws
        /// its last image.
        /// </summary>
        public bool renderCameraPaneImpl(CameraPane cam, bool paused) {
            bool ret = false;
            if(paused) {
                ret = cam.renderLastImage(expandRect: true);
            }
            else if (cam.Visible) {
                // An empty ImageRect means no frame has been sized for this pane yet, so there is
                // nothing to redraw from the last image.
                if (ret = cam.ImageRect.empty()) {
                    // A status is drawn instead of an empty pane in two cases: the pane is Covert
                    // or CoverUp while covert display is off, or the pane is in Status state. All
                    // other states only clear the pane.
                    if ((!DisplayCovert && (cam.Status == (int)CameraPane.CoverUpStatus.Covert || cam.Status == (int)CameraPane.CoverUpStatus.CoverUp) || cam.Status == (int)CameraPane.CoverUpStatus.Status)) {
                        ret = cam.renderStatus();
                    }
                    else {
                        // Normal and other states clear a pane that has no image rect yet.
                        ret = cam.clear();
                    }
                }
                else {
                    ret = cam.renderLastImage(expandRect: true);
                }
            }
            return ret;
        }
        /// <summary>
        /// A call with just a count binds to this overload instead of the one with an optional
        /// locked parameter, because C# prefers the candidate that needs no default arguments. It
        /// always passes locked false.
        /// </summary>
        public void setPanesDecodingThreadCount(int count) {
            foreach (int key in _panes.Keys)
                setPaneDecodingThreadCount(key, count, false);
        }
        public void setPanesDecodingThreadCount(int count, bool locked = false) {
            foreach (int key in _panes.Keys)
                setPaneDecodingThreadCount(key, count, locked);
        }
        public void setPaneDecodingThreadCount(int pidx, int count, bool locked = false) {
            CameraPane pane;
            // Indices that are invalid or missing from _panes are ignored without an error.
            if (validPaneIndex(pidx) && _panes != null && _panes.TryGetValue(pidx, out pane))
                pane.setDecodingThreadCount(count, locked);
        }

        public bool setPanesByLayout(int width, int height) {
            return setPanesByLayout(width, height, _layout, _panes);
        }
        /// <summary>
        /// A null size returns false before any pane is touched.
        /// </summary>
        public bool setPanesByLayout(sdk.Size size) {
            if (size == null)
                return false;
            return setPanesByLayout(size.Width, size.Height, _layout, _panes);
        }
        /// <summary>
        /// Predefined grids divide the area by integer division, so leftover pixels at the right
        /// and bottom stay unused. For example, 1921x1081 with 4 columns and 3 rows gives 480x360
        /// cells. Panes beyond the layout's PaneCount are hidden rather than removed.
        /// </summary>
        public bool setPanesByLayout(int width, int height, ScreenLayout layout, Dictionary<int, CameraPane> panes) {
            bool ret = false;
            if(layout?.Valid == true && panes != null) {
                float x = 0f;
                float y = 0f;
                float cell_w = (float)width;
                float cell_h = (float)height;
                // Panes with index PaneCount and above are hidden in the grid branch; panes 1 and
                // up are hidden in the single branch.
                int visiblePaneCount = layout.PaneCount;
                // The full drawing area, used to check grid cells and to clip image rects.
                Rect box = new Rect(x, y, width, height);
                if (layout.IsPredefined) {
                    if(layout.PaneCount > 1) {
                        int row = layout.Row;
                        int col = layout.Column;
                        // width/col and height/row are integer divisions, done before the
                        // conversion to float.
                        cell_w = width / col;
                        cell_h = height / row;
                        // The loop covers every pane, not only the visible ones, so panes left
                        // over from a larger earlier layout are hidden here.
                        for (int i = 0; i < panes.Count; i++) {
                            if (i < visiblePaneCount) {
                                int c = i % col;
                                // This is the row-major position: with col=4, i=6 gives c=2 and
                                // r=1.
                                int r = (i - c) / col;
                                // With 1920x1080 and a 4x3 grid, cells are 480x360, so pane 6 at
                                // column 2 and row 1 starts at (960, 360).
                                x = (float)c * cell_w;
                                y = (float)r * cell_h;
                                Rect rc = new Rect(x, y, cell_w, cell_h);
                                // A cell that falls outside the full box stops the loop. The
                                // remaining panes keep their old rects and visibility, and the
                                // method returns false.
                                if((ret=box.Contains(rc)) == false) {
                                    sdk.Profile.printScreen(0, "pane rect calc error!");
                                    break;
                                }
                                CameraPane pane = panes[i];
                                using (pane.Lock.guard(true, null)) {
                                    using (_painter.Lock.guard(true, null)) {
                                        pane.Visible = true;
                                        pane.PaneRect = rc;
                                        // The harbor and dewarp menu rects are derived from the
                                        // pane rect, so they move with every layout change.
                                        pane.HarborRect = CameraPane.calcHarborRect(rc);
                                        pane.DewarpMenuRect = CameraPane.calcDewarpMenuRect(rc);
                                        sdk.FrameElement frame = pane.LastFrame;
                                        // ImageRect is only recomputed once the pane has drawn a
                                        // frame, which is when LastCalcSize is set. Otherwise it
                                        // is left for the first frame to size.
                                        if ((pane.LastCalcSize.empty()==false) && (frame != null)) {
                                            // Recalculate image rect when original image size of current pane changed
                                            Rect imageRect = CameraPane.calcImagePaneByRatio(frame.Width, frame.Height, pane.PaneRect, pane.AspectRatio);
                                            // Rect.Intersect clips the image rect to the screen
                                            // box and leaves Rect.Empty when the two do not
                                            // overlap.
                                            imageRect.Intersect(box);
                                            if (Singleton<Preference>.get().Screen.DisplayPaneBorder) {
                                                // The border shrinks each side by twice its
                                                // thickness. For a thickness of 1, a 480x360 rect
                                                // becomes 476x356.
                                                float inflate = -2f * Singleton<Preference>.get().Screen.PaneBorderThickness;
                                                imageRect.Inflate(inflate, inflate);
                                            }
                                            // Width and height are rounded down to even values,
                                            // which keeps them usable for texture sizes.
                                            pane.ImageRect = imageRect.lessOrEqualEven();
                                        }
                                    }
                                    pane.DecodingThreadCount = 1;
                                }
                            }
                            else {
                                CameraPane pane = panes[i];
                                using (pane.Lock.guard(true, null)) {
                                    using (_painter.Lock.guard(true, null)) {
                                        pane.Visible = false;
                                    }
                                }
                                // Hidden panes keep their old rects; only Visible is cleared.
                                continue;
                            }
                        }
                    }
                    else {// Single Channel
                        // Unlike the grid branch, this branch sizes the image from LastCalcSize
                        // itself and does not need a last frame.
                        CameraPane pane = panes[0];
                        if (pane != null) {
                            using (pane.Lock.guard(true, null)) {
                                using (_painter.Lock.guard(true, null)) {
                                    pane.Visible = true;
                                    pane.PaneRect = box;
                                    pane.HarborRect = CameraPane.calcHarborRect(box);
                                    pane.DewarpMenuRect = CameraPane.calcDewarpMenuRect(box);
                                    Size size = pane.LastCalcSize;
                                    if (size.empty()==false) {
                                        Rect imageRect = CameraPane.calcImagePaneByRatio(size.Width, size.Height, pane.PaneRect, pane.AspectRatio);
                                        imageRect.Intersect(box);
                                        if (Singleton<Preference>.get().Screen.DisplayPaneBorder) {
                                            float inflate = -2f * Singleton<Preference>.get().Screen.PaneBorderThickness;
                                            imageRect.Inflate(inflate, inflate);
                                        }
                                        pane.ImageRect = imageRect.lessOrEqualEven();
                                    }
                                    // Only the single-pane branch picks a decoding thread count
                                    // from preferences; grid panes are always forced to 1.
                                    pane.DecodingThreadCount = (_layout.IsSingle
                                            ? Singleton<Preference>.get().Screen.SinglePaneDecodingThreadCount
                                            : Singleton<Preference>.get().Screen.MultiPaneDecodingThreadCount);
                                    // The result is true only when pane 0 exists; the hiding of
                                    // the other panes does not change it.
                                    ret = true;
                                }
                            }
                        }
                        if (panes.Count > 1) {
                            // Panes 1 and up are hidden so that only pane 0 fills the box.
                            for (int i = 1; i < _panes.Count; i++) {
                                CameraPane pane2 = panes[i];
                                if (pane2 != null) {
                                    using (pane2.Lock.guard(true, null)) {
                                        using (_painter.Lock.guard(true, null)) {
                                            pane2.Visible = false;
                                        }
                                    }
                                    continue;
                                }
                            }
                        }
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Titles are copied into the map but not applied to panes; setPaneTitles or a remap
        /// through setChannelPaneMap shows them. A null desc only empties the map.
        /// </summary>
        public void setHostCameraDesc(Dictionary<int, string> desc) {
            if (_cameraTitleMap != null) {
                _cameraTitleMap.clear();
                if (desc != null) {
                    foreach (KeyValuePair<int, string> kv in desc) {
                        _cameraTitleMap.add(kv.Key, kv.Value.clone());
                    }
                }
            }
        }
        /// <summary>
        /// Runs setPaneTitle for each channel in the current set; channels with no mapped pane are
        /// skipped.
        /// </summary>
        public void setPaneTitles() {
            if (_channels != null) {
                foreach (int channel in _channels) {
                    setPaneTitle(channel);
                }
            }
        }
        /// <summary>
        /// With no titles at all, the pane shows the default name from its camera, so host camera 2
        /// shows "CAM3". With titles present but none for this channel, the pane's title is left
        /// unchanged.
        /// </summary>
        public void setPaneTitle(int channel) {
            if (_cameraTitleMap == null || _cameraTitleMap.Count == 0) {
                CameraPane pane = paneByHostCamera(channel);
                if (pane != null)
                    pane.Title = "CAM" + string.Format("{0:D}", pane.HostCamera + 1);
                return;
            }
            string title;
            if (_cameraTitleMap.TryGetValue(channel, out title)) {
                CameraPane pane = paneByHostCamera(channel);
                if (pane != null) {
                    pane.Title = title;
                }
            }
        }
        /// <summary>
        /// The map is kept by reference and only takes effect when setPaneStatus or setPaneStatuses
        /// is called.
        /// </summary>
        public void setHostCameraStatus(Dictionary<int, int> status) {
            _statusMap = status;
        }

        /// <summary>
        /// Both maps are kept by reference and applied at once to every pane, including hidden
        /// ones.
        /// </summary>
        public void setPanesPTZ(Dictionary<int, sbyte> ptzStatus, Dictionary<int, uint> ptzFunction) {
            _ptzStatusMap = ptzStatus;
            _ptzFunctionMap = ptzFunction;
            foreach (CameraPane pane in _panes.Values) {
                setPanePTZ(pane);
            }
        }

        public void setPanePTZ(CameraPane pane) {
            if (pane != null) {
                int camera = pane.HostCamera;
                // A pane keeps its previous PTZ flags when its camera is missing from the status
                // map or is not a valid camera.
                if (sdk.CAMERA.valid(camera) && _ptzStatusMap != null && _ptzStatusMap.ContainsKey(camera)) {
                    sbyte status = -1;
                    if (_ptzStatusMap.TryGetValue(camera, out status)) {
                        // A negative sbyte status wraps when cast to uint, so -1 becomes
                        // 0xFFFFFFFF.
                        pane.PTZStatus = (uint)status;
                        // The PTZ functions are only applied for status 1 and above. With status 1
                        // and above but no function entry, the old PTZFunctions value is kept.
                        if (status >= 1) {
                            uint functions = 0;
                            if (_ptzFunctionMap != null && _ptzFunctionMap.TryGetValue(camera, out functions)) {
                                pane.PTZFunctions = functions;
                                return;
                            }
                        }
                        else {
                            // Status 0 or below clears all PTZ functions, while the status itself
                            // is still stored.
                            pane.PTZFunctions = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates each channel in the current set. With render true, panes whose new status is
        /// neither Normal nor None draw it at once.
        /// </summary>
        public void setPaneStatuses(bool render) {
            if(_channels != null) {
                foreach (int channel in _channels) {
                    setPaneStatus(channel, render);
                }
            }
        }
        /// <summary>
        /// A channel with no mapped pane is ignored.
        /// </summary>
        public void setPaneStatus(int channel, bool render) {
            CameraPane pane = paneByHostCamera(channel);
            if (pane != null) {
                // With no status data at all, every pane is treated as Normal.
                if (_statusMap == null || _statusMap.Count == 0) {
                    pane.Status = (int)CameraPane.CoverUpStatus.Normal;
                    return;
                }
                int status, covert;
                // The status is only updated when both the status map and the covert map have an
                // entry for this channel. A null covert map would throw here.
                if (_statusMap.TryGetValue(channel, out status) && _covertMap.TryGetValue(channel, out covert)) {
                    // The pane status is derived from both the raw status and the covert flag for
                    // the channel.
                    pane.Status = CameraPane.toCameraPaneStatus(status, covert);
                    if(pane.Status != (int)CameraPane.CoverUpStatus.Normal && pane.Status != (int)CameraPane.CoverUpStatus.None) {
                        if(render) pane.renderStatus();
                    }
                }
            }
}
        /// <summary>
        /// Stored by reference; it takes effect on the next setPaneStatus call.
        /// </summary>
        public void setHostCameraCovertStatus(Dictionary<int, int> covert) {
            _covertMap = covert;
        }

        public void clearBuffer() {
            _actuator?.clearBuffer();
        }
        /// <summary>
        /// Reserves a pause with no callback; wait decides whether the caller blocks until the
        /// pause happens.
        /// </summary>
        public void pause(bool wait = false) {
            _actuator.reservePause(wait, null);
        }
        /// <summary>
        /// blocked waits until the actuator has paused; on the actuator's own thread (an end-of-play
        /// action) it does not wait, since only that thread's loop can pause it.
        /// </summary>
        public void pause(Action fnOnScreenPaused, bool blocked = false) {
            _actuator?.reservePause(blocked, fnOnScreenPaused);
        }

        public void pause(bool wait, sdk.ChannelSet channels, sdk.ChannelSet clearChs, Action actionOnPaused, bool resetLastFrame=true, bool clearOut=false, bool clearBuf=true) {
            // The callback runs once the actuator has actually paused. Frames are cleared first,
            // then the remap, then the layout, and clearOut comes last so it wins over the new
            // layout.
            _actuator?.reservePause(wait, () => {
                if (clearBuf) {
                    // Only the channels in clearChs are cleared, and resetLastFrame decides
                    // whether their last frames are dropped too.
                    _actuator.clearBuffer(clearChs, resetLastFrame);
                }
                if (channels != null && channels.Count > 0) {
                    // The panes are remapped in the order the new channel set yields its cameras.
                    setChannelPaneMap(channels);
                    int layout = 0;
                    if (channels != null && channels.Count > 0) {
                        // The grid is chosen as the nearest square layout that fits the channel
                        // count.
                        layout = ScreenLayout.getNearestSquareLayoutFromPaneCount(channels.Count);
                    }
                    // resetPanes and render both follow clearBuf, so without a buffer clear the
                    // new layout is installed but panes are only recomputed if its id changed.
                    setLayout(layout, resetPanes:clearBuf, render:clearBuf);
                }
                if (clearOut) {
                    // Layout 0 is applied without rendering and the visible panes are then
                    // cleared, which leaves an empty screen.
                    setLayout(0, resetPanes:true, render:false);
                    clear();
                }
                // The caller's callback runs after every step above, whether or not channels were
                // given.
                sdk.Invoker.invoke(actionOnPaused);
            });
        }
        /// <summary>
        /// Only visible panes are cleared. Each pane's LastFrame is dropped first, so a later
        /// redraw of the last image has no frame to show.
        /// </summary>
        public void clear() {
            if(_panes != null) {
                foreach(var p in _panes) {
                    CameraPane pane = p.Value;
                    if(pane != null && pane.Visible == true) {
                        pane.LastFrame = null;
                        pane.clear();
                    }
                }
            }
        }
        public void clear(bool locked) {
            _la.access(clear, locked);
        }
        public void clearRenderContexts() {
        }
        /// <summary>
        /// Returns this so that actuator callbacks can be set in a chain.
        /// </summary>
        public ScreenPane setActionOnEndOfPlay(Action fnEOP) {
            _actuator?.setActionOnEndOfPlay(fnEOP);
            return this;
        }
        public ScreenPane setActionOnFrameDrawn(Action a) {
            _actuator?.setActionOnFrameDrawn(a);
            return this;
        }

        /// <summary>
        /// A null or invalid size returns false before any layout work. Called with no arguments,
        /// renderCameraPanes binds to the parameterless overload, which does not take the lock
        /// wrapper.
        /// </summary>
        public bool refreshLayout(sdk.Size size) {
            bool ret = (size?.valid() == true) && setPanesByLayout(size);
            if(ret) {
                ret = renderCameraPanes();
            }
            return ret;
        }

        /// <summary>
        /// The comparison against null makes this a first-come reservation: a second caller gets
        /// false and its callback is not stored.
        /// </summary>
        public bool reserveRenderingOnComposition(Func<bool> fn) {
            // This reserves only when no reservation is pending. It returns false if another
            // callback is already waiting for invalidate() to consume it.
            return Interlocked.CompareExchange(ref _fnReservedRendering, fn, null)==null;
        }
        public bool resize(double w, double h, bool locked = false ) {
            return _la.access(true,resize, w, h, locked);
        }
        /// <summary>
        /// A pane counts when it is visible and either Normal or already sized with an image rect.
        /// For example, in a 2x2 layout with one Covert pane that has never drawn a frame, the
        /// count is 3.
        /// </summary>
        public int activePaneCount() {
            int paneCount = 0;
            for (int i = 0; i < _panes.Count; i++) {
                CameraPane pane = _panes[i];
                if (pane?.Visible == true) {
                    if (pane.Status == (int)CameraPane.CoverUpStatus.Normal || pane.ImageRect.empty() == false)
                        paneCount++;
                }
            }
            return paneCount;
        }
        public int activePaneCount(bool locked = false) {
            return _la.access(activePaneCount,locked:true);
        }
        /// <summary>
        /// Uses the same criteria as activePaneCount, but also drops panes whose host camera is not
        /// a valid camera number, such as -1 for an unmapped pane.
        /// </summary>
        public sdk.ChannelSet activeChannels() {
            sdk.ChannelSet chs = new sdk.ChannelSet();
            for(int i=0; i<_panes.Count; i++) {
                CameraPane pane = _panes[i];
                if(pane?.Visible == true) {
                    if(pane.Status == (int)CameraPane.CoverUpStatus.Normal || pane.ImageRect.empty()==false) {
                        if (sdk.CAMERA.valid(pane.HostCamera))
                            chs.Add(pane.HostCamera);
                    }
                }
            }
            return chs;
        }
        public sdk.ChannelSet activeChannels(bool locked = false) {
            return _la.access(activeChannels, locked);
        }
        /// <summary>
        /// Returns -1 when nothing is selected or the selected pane cannot be found.
        /// </summary>
        public int selectedPaneCamera() {
            if (sdk.INDEX.valid(_selectedIndex))
                return pane(_selectedIndex)?.HostCamera ?? -1;
            return -1;
        }
        public int selectedPaneCamera(bool locked = false) {
            return _la.access(-1,selectedPaneCamera, locked:true);
        }
        /// <summary>
        /// This is the layout's pane count, not a count of panes whose Visible flag is set.
        /// </summary>
        public int visiblePaneCount() {
            return _layout?.PaneCount ?? 0;
        }
        public int visiblePaneCount(bool locked = false) {
            return _la.access(visiblePaneCount, locked);
        }
        public CameraPane selectedPane(bool locked=false) {
            return _la.access(selectedPane, locked);
        }
        /// <summary>
        /// Resolves _selectedIndex through pane, so an index of -1 gives null.
        /// </summary>
        public CameraPane selectedPane() {
            return pane(_selectedIndex);
        }
        public void setSelectedPane(CameraPane pane, bool locked = false) {
            _la.access(true,setSelectedPane, pane, locked);
        }
        /// <summary>
        /// The pane Selected flags change only when the atomic swap actually changed the index. A
        /// null pane makes newIndex -1, so pane(-1) is null and the dereference at the last line
        /// throws.
        /// </summary>
        public void setSelectedPane(CameraPane pane) {
            int oldIndex = _selectedIndex;
            int newIndex  = pane?.Index ?? -1;
            // The exchange is skipped when _selectedIndex is no longer oldIndex, so a concurrent
            // change is not overwritten.
            if (InterlockedExtension.exchange(ref _selectedIndex, newIndex, oldIndex) != newIndex) {
                CameraPane old_pane = this.pane(oldIndex);
                CameraPane new_pane = this.pane(newIndex);
                old_pane.Selected = false;
                new_pane.Selected = true;
            }
        }

        public int SelectedPaneIndex => _selectedIndex;
        public int SelectedPaneCamera => selectedPaneCamera();
        public CameraPane SelectedPane { get => selectedPane(); set => setSelectedPane(value); }
        public int ActivePaneCount => activePaneCount();
        public sdk.ChannelSet ActiveChannels => activeChannels();
        public int VisiblePaneCount => visiblePaneCount();
        /// <summary>
        /// -1 only when there is no layout object.
        /// </summary>
        public int LayoutId => _layout?.ID ?? -1;
        public ScreenLayout Layout => _layout;
        public Func<int, List<sdk.RectF>> FnPrivacyZoneLookUp {
            get => _fnPrivacyZoneLookUp;
            set => _fnPrivacyZoneLookUp = value;
        }
        public Func<List<sdk.RectF>> FnDetectedMasksLookUp {
            get => _fnDetectedMasksLookUp;
            set => _fnDetectedMasksLookUp = value;
        }
        public Func<sdk.OSDWaterMark> FnOSDWatermarkLookUp {
            get => _fnOSDWatermarkLookUp;
            set => _fnOSDWatermarkLookUp = value;
        }
        public Func<sdk.OSDWaterMark> FnServiceOSDWatermarkLookUp {
            get => _fnServiceOSDWatermarkLookUp;
            set => _fnServiceOSDWatermarkLookUp = value;
        }
        public Func<Canvas> FnGetOSDCanvas {
            get => _fnGetOSDCanvas;
            set => _fnGetOSDCanvas = value;
        }
        /// <summary>
        /// Stored as an int and converted through the toBool and set extensions.
        /// </summary>
        public bool DisplayMosaic {
            get => _displayMosaic.toBool();
            set => _displayMosaic.set(value);
        }

// Context Menu Handler
        protected bool initializeContextMenu(Image owner) {
            bool ret = false;                
            if(owner!=null) {
                if((_contextMenu = createContextMenu())!=null) {
                    if((_dewarpMenu = createDewarpMenu())!=null) {
                        if (Singleton<Preference>.get().Screen.UseCameraPaneContextMenu)
                            attachContextMenu();
                        ret = true;
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Puts the main menu on the owner Image; returns false when the owner or the menu is null.
        /// </summary>
        protected bool attachContextMenu() {
            bool ret = false;
            if (_owner != null && _contextMenu != null) {
                _owner.ContextMenu = _contextMenu;
                ret = true;
            }
            return ret;
        }
        /// <summary>
        /// Removing the menu from the owner leaves the menu object and its handlers in place, so
        /// attachContextMenu can put it back.
        /// </summary>
        protected bool detachContextMenu() {
            bool ret = false;
            if (_owner != null) {
                _owner.ContextMenu = null;
                ret = true;
            }
            return ret;
        }
        /// <summary>
        /// Detaches the menu from the owner and empties both menus' item collections.
        /// </summary>
        protected void finalizeContextMenu() {
            _owner.ContextMenu = null;
            cleanupContextMenu(_contextMenu);
            cleanupContextMenu(_dewarpMenu);
        }
        /// <summary>
        /// Top-level order is Mount, View, Filter, a separator, ePTZ, another separator and Display
        /// Original. Each item's Name is what identifies it to the pane's click handler.
        /// </summary>
        public ContextMenu createDewarpMenu() {
            ContextMenu cm = new ContextMenu() { Name = "MENU_DEWARP_SI" };
            if(cm!=null) {
                MenuItem view = new MenuItem { Header = "View", Name = "MENU_DWSI_VIEW" };
                if(view != null) {
                    MenuItem single = new MenuItem { Header = "Single", Name = "MENU_DWSI_VIEW_SINGLE" };
                    if (single != null) {
                        view.Items.Add(single);
                    }
                    MenuItem quad = new MenuItem { Header = "Quad", Name = "MENU_DWSI_VIEW_QUAD" };
                    if (quad != null) {
                        view.Items.Add(quad);
                    }
                    MenuItem panoramic = new MenuItem { Header = "Panoramic", Name = "MENU_DWSI_VIEW_PANORAMIC" };
                    if (panoramic != null) {
                        view.Items.Add(panoramic);
                    }
                }
                MenuItem mount = new MenuItem { Header = "Mount", Name = "MENU_DWSI_MOUNT" };
                if(mount != null) {
                    MenuItem auto = new MenuItem { Header = "Auto", Name = "MENU_DWSI_MOUNT_AUTO" };
                    if (auto != null) {
                        mount.Items.Add(auto);
                    }
                    MenuItem wall = new MenuItem { Header = "Wall", Name = "MENU_DWSI_MOUNT_WALL" };
                    if (wall != null) {
                        mount.Items.Add(wall);
                    }
                    MenuItem ceiling = new MenuItem { Header = "Ceiling", Name = "MENU_DWSI_MOUNT_CEILING" };
                    if (ceiling != null) {
                        mount.Items.Add(ceiling);
                    }
                    MenuItem desktop = new MenuItem { Header = "Desktop", Name = "MENU_DWSI_MOUNT_DESKTOP" };
                    if (desktop != null) {
                        mount.Items.Add(desktop);
                    }
                }
                MenuItem filter = new MenuItem { Header = "Filter", Name = "MENU_DWSI_FILTER" };
                if(filter != null) {
                    MenuItem nn = new MenuItem{ Header = "Nearest", Name = "MENU_DWSI_FILTER_NN" };
                    if (nn != null) {
                        filter.Items.Add(nn);
                    }
                    MenuItem linear = new MenuItem { Header = "Linear", Name = "MENU_DWSI_FILTER_LINEAR" };
                    if (linear != null) {
                        filter.Items.Add(linear);
                    }
                    MenuItem cubic = new MenuItem { Header = "Cubic", Name = "MENU_DWSI_FILTER_CUBIC" };
                    if (cubic != null) {
                        filter.Items.Add(cubic);
                    }
                    MenuItem linearNNOnPTZ = new MenuItem { Header = "Linear, NN OnPTZ", Name="MENU_DWSI_FILTER_LINEAR_NN" };
                    if (linearNNOnPTZ != null) {
                        filter.Items.Add(linearNNOnPTZ);
                    }
                }
                MenuItem ePtz = new MenuItem { Header = "ePTZ", Name="MENU_DWSI_EPTZ" };
                MenuItem displayOriginal = new MenuItem { Header = "Display Original", Name="MENU_DWSI_ORIGINAL" };

                cm.Items.Add(mount);
                cm.Items.Add(view);
                cm.Items.Add(filter);
                cm.Items.Add("-");

                cm.Items.Add(ePtz);
                cm.Items.Add("-");

                cm.Items.Add(displayOriginal);
                // Click handlers are attached only after the whole tree is built, since
                // addClickEventHandlerAll walks just the items present at that moment.
                addClickEventHandlerAll(cm.Items, onDewarpMenuItemClick);
                cm.Opened += onDewarpMenuPopup;
            }
            return cm;
        }
        /// <summary>
        /// Top-level items are Aspect Ratio, Dewarp, Streams and PTZ. Streams has no children here,
        /// and Dewarp starts disabled.
        /// </summary>
        public ContextMenu createContextMenu() {
            ContextMenu cm = new ContextMenu();
            if (cm != null) {
                cm.Name = "CONTEXT_MENU";

                MenuItem itemRatio = new MenuItem {
                    Header = "Aspect Ratio",
                    Name = "MENU_ASPECT_RATIO",
                };
                if (itemRatio != null) {
                    MenuItem itemOriginal = new MenuItem { Header = "Original", Name = "MENU_AR_ORIGINAL" };
                    itemRatio.Items.Add(itemOriginal);

                    MenuItem itemOneToOne = new MenuItem { Header = "Fit-to-Pane", Name = "MENU_AR_FIT_TO_PANE" };
                    itemRatio.Items.Add(itemOneToOne);
                }
                MenuItem itemDewarp = new MenuItem {
                    Header = "Dewarp",
                    Name = "MENU_DEWARP",
                };
                if (itemDewarp != null) {
                    MenuItem itemDmView = new MenuItem {
                        Header = "View",
                        Name = "MENU_DW_VIEW",
                    };
                    if(itemDmView != null) {
                        MenuItem itemEP = new MenuItem { Header = "ePTZ", Name = "MENU_DW_VIEW_ePTZ" };
                        if (itemEP != null) {
                            itemDewarp.Items.Add(itemEP);
                        }

                        MenuItem itemQuad = new MenuItem { Header = "Quad", Name = "MENU_DW_VIEW_QUAD" };
                        if (itemQuad != null) {
                            itemDewarp.Items.Add(itemQuad);
                        }

                        MenuItem itemPeri = new MenuItem { Header = "Panorama", Name = "MENU_DW_VIEW_PERI" };
                        if (itemPeri != null) {
                            itemDewarp.Items.Add(itemPeri);
                        }
                    }
                    MenuItem itemDmSplit = new MenuItem {
                        Header = "Mount",
                        Name = "MENU_DW_MOUNT",
                    };
                    if(itemDmSplit != null) {
                        MenuItem itemMountCeiling = new MenuItem { Header = "Ceiling", Name = "MENU_DW_MOUNT_CEILING" };
                        if (itemMountCeiling != null) {
                            itemDmSplit.Items.Add(itemMountCeiling);
                        }

                        MenuItem itemMountWall = new MenuItem { Header = "Wall", Name = "MENU_DW_MOUNT_WALL" };
                        if (itemMountWall != null) {
                            itemDmSplit.Items.Add(itemMountWall);
                        }

                        MenuItem itemMountDesktop = new MenuItem { Header = "Desktop", Name = "MENU_DW_MOUNT_DESKTOP" };
                        if (itemMountDesktop != null) {
                            itemDmSplit.Items.Add(itemMountDesktop);
                        }

                        itemDewarp.Items.Add(itemDmSplit);
                    }

                    MenuItem itemOriginalImage = new MenuItem { Header = "Original Image", Name = "MENU_DW_ORIGINAL_IMAGE" };
                    if (itemOriginalImage != null) {
                        itemDewarp.Items.Add(itemOriginalImage);
                    }

                    // Dewarp is disabled at creation; it is left disabled here.
                    itemDewarp.IsEnabled = false;
                }
                MenuItem itemStream = new MenuItem {
                    Header = "Streams",
                    Name = "MENU_STREAM",
                };

                MenuItem itemPTZ = new MenuItem {
                    Header = "PTZ",
                    Name = "MENU_PTZ",
                };
                if (itemPTZ != null) {
                    MenuItem itemPtzOnePush = new MenuItem { Header = "OnePush", Name = "MENU_PTZ_ONEPUSH" };
                    if (itemPtzOnePush != null) {
                        itemPTZ.Items.Add(itemPtzOnePush);
                    }
                }

                cm.Items.Add(itemRatio);
                cm.Items.Add(itemDewarp);
                cm.Items.Add(itemStream);
                cm.Items.Add(itemPTZ);

                // Opened and Click are both forwarded to whichever pane is selected at the time
                // the event fires.
                cm.Opened += onMenuPopup;
                addClickEventHandlerAll(cm.Items, onMenuItemClick);
            }
            return cm;
        }
        private void onMenuPopup(object sender, RoutedEventArgs e) {
            // Menu events go to whichever pane is selected when they fire. The right-button-down
            // handler selects the pane under the cursor before the menu opens.
            int indexJustNow = _selectedIndex; // 우클릭을 한 Pane의 index를 의미
            if (sdk.INDEX.valid(indexJustNow)) {
                // The indexer is reached only for an index that INDEX.valid accepts.
                CameraPane pane = _panes[indexJustNow];
                pane?.onMenuPopup(sender, e);
            }
        }
        private void onMenuItemClick(object sender, RoutedEventArgs e) {
            int indexJustNow = _selectedIndex; // 우클릭을 한 Pane의 index를 의미
            if (sdk.INDEX.valid(indexJustNow)) {
                CameraPane pane = _panes[indexJustNow];
                pane?.onMenuItemClick(sender, e);
            }
        }
        private void onDewarpMenuPopup(object sender, RoutedEventArgs e) {
            int indexJustNow = _selectedIndex; // 우클릭을 한 Pane의 index를 의미
            if (sdk.INDEX.valid(indexJustNow)) {
                CameraPane pane = _panes[indexJustNow];
                pane?.onDewarpMenuPopup(sender, e);
            }
        }
        protected void onDewarpMenuItemClick(object sender, RoutedEventArgs e) {
            int indexJustNow = _selectedIndex; // 우클릭을 한 Pane의 index를 의미
            if (sdk.INDEX.valid(indexJustNow)) {
                CameraPane pane = _panes[indexJustNow];
                pane?.onDewarpMenuItemClick(sender, e);
            }
        }
        /// <summary>
        /// Only the menu's item collection is emptied; the handlers on those items are not removed.
        /// </summary>
        public void cleanupContextMenu(ContextMenu cm) {
            if (cm != null) {
                if (cm.Items != null) {
                    cm.Items.Clear();
                }
                // This only clears the local parameter; the caller's field still holds the menu.
                cm = null;
            }
        }

        /// <summary>
        /// Click handlers are attached recursively, so every nested submenu item gets the same
        /// handler. Separators added as strings are skipped because they are not MenuItem objects.
        /// </summary>
        public void addClickEventHandlerAll(ItemCollection menus, RoutedEventHandler handler) {
            // Empty or null collections end the recursion.
            if (menus != null && menus.Count > 0) {
                for (int i = 0; i < menus.Count; i++) {
                    MenuItem mi = menus[i] as MenuItem;
                    if (mi != null) {
                        mi.Click += handler;
                        addClickEventHandlerAll(mi.Items, handler);
                    }
                }
            }
        }
        public ContextMenu DewarpMenu => _dewarpMenu;

        /// <summary>
        /// The callback is stored for panes created later and copied into every existing pane,
        /// skipping null entries.
        /// </summary>
        public void setFnRemoveMasks(Func<PrivacyObject, sdk.IndexRange, bool> fn) {
            _fnRemoveMasks = fn;
            _panes.forValues(pane => {
                if(pane!=null) {
                    pane.FnRemoveMasks = fn;
                }
            });
        }
        /// <summary>
        /// Same propagation as setFnRemoveMasks, for adding masks.
        /// </summary>
        public void setFnFnAddMasks(Func<PrivacyObject, sdk.IndexRange, PrivacyMask, bool> fn) {
            _fnAddMasks = fn;
            _panes.forValues(pane => {
                if(pane != null) {
                    pane.FnAddMasks = fn;
                }
            });
        }

        /// <summary>
        /// Same propagation as setFnRemoveMasks, for timeline updates.
        /// </summary>
        public void setFnUpdateTimeLine(Func<PrivacyObject, bool> fn) {
            _fnUpdateTimeLine = fn;
            _panes.forValues(pane => {
                if (pane != null) {
                    pane.FnUpdateTimeLine = fn;
                }
            });
        }
        /// <summary>
        /// Only stored; resetBackground calls it with false before replacing the background texture
        /// and with true afterwards.
        /// </summary>
        public void setFnSubscribeRenderingEvent(Action<bool> fn) {
            _fnSubscribeRenderingEvent = fn;
        }

        public Func<PrivacyObject, sdk.IndexRange, bool> FnRemoveMasks {
            get => _fnRemoveMasks;
            set => setFnRemoveMasks(value);
        }
        public Func<PrivacyObject, sdk.IndexRange, PrivacyMask, bool> FnAddMasks {
            get => _fnAddMasks;
            set => setFnFnAddMasks(value);
        }
        public Func<PrivacyObject, bool> FnUpdateTimeLine { 
            get => _fnUpdateTimeLine;
            set => setFnUpdateTimeLine(value);
        }
        public Action<bool> FnSubscribeRenderingEvent {
            get => _fnSubscribeRenderingEvent;
            set => setFnSubscribeRenderingEvent(value);
        }

        /// <summary>
        /// 5000 ticks is 0.5 ms, so the timer fires almost at once but only after the next
        /// dispatcher pass.
        /// </summary>
        protected static TimeSpan SurfaceResizeTriggerInterval => new TimeSpan(ticks: 5000L);
        /// <summary>
        /// Only visible panes are tested. Rect.Contains includes the edges, so a point on a border
        /// shared by two cells matches both, and the first match found is returned.
        /// </summary>
        public CameraPane paneByPoint(Point pt) {
            return _panes.findFirstValue(v => v.visible() && v.paneRect().Contains(pt));
        }
#region Handling WPF Event from user i/o from Main Window
        /// <summary>
        /// Mouse and focus events are attached to the owner Image, while the resize handler may go
        /// on the parent Grid depending on the image's Stretch. Returns false with no owner.
        /// </summary>
        protected bool initializeEventHandler(Image owner) {
            bool ret = false;
            if (owner != null) {
                owner.MouseLeftButtonDown += onScreenMouseLeftButtonDown;
                owner.MouseLeftButtonUp   += onScreenMouseLeftButtonUp;

                owner.MouseRightButtonDown += onScreenMouseRightButtonDown;
                owner.MouseRightButtonUp   += onScreenMouseRightButtonUp;

                owner.MouseMove  += onScreenMouseMove;
                owner.MouseEnter += onScreenMouseEnter;
                owner.MouseLeave += onScreenMouseLeave;

                owner.GotFocus += onScreenGotFocus;
                owner.LostFocus+= onScreenLostFocus;

                initializeResizeEventHandler(owner);
                ret = true;
            }
            return ret;
        }
        /// <summary>
        /// Each handler is removed from the same source it was attached to.
        /// </summary>
        protected void finalizeEventHandler(Image owner) {
            if (owner != null) {
                owner.MouseLeftButtonDown -= onScreenMouseLeftButtonDown;
                owner.MouseLeftButtonUp   -= onScreenMouseLeftButtonUp;

                owner.MouseRightButtonDown -= onScreenMouseRightButtonDown;
                owner.MouseRightButtonUp   -= onScreenMouseRightButtonUp;

                owner.MouseMove  -= onScreenMouseMove;
                owner.MouseEnter -= onScreenMouseEnter;
                owner.MouseLeave -= onScreenMouseLeave;

                owner.GotFocus -= onScreenGotFocus;
                owner.LostFocus -= onScreenLostFocus;

                finalizeResizeEventHandler(owner);
            }
        }
        /// <summary>
        /// The mouse is captured first so that the release of this press comes back to the owner
        /// Image even off the image.
        /// </summary>
        private void onScreenMouseLeftButtonDown(object s, System.Windows.Input.MouseButtonEventArgs e) {
            // The mouse is captured so that drags leaving the image still deliver the matching
            // button-up to this control.
            if(Mouse.Captured != Owner) 
                Mouse.Capture(Owner);

            Point pt = e.GetPosition(Owner);
            Profile.printScreen(3, "screen mouse left down {0}", pt);

            // The pane is selected and both panes are redrawn from their last images before the
            // press is forwarded, so the pane handler already sees itself as selected.
            CameraPane oldPane = SelectedPane;
            CameraPane newPane = paneByPoint(pt);
            if (newPane != null) {
                // oldPane can be null here when no pane is selected.
                if (newPane.index() != oldPane.index()) {
                    SelectedPane = newPane;
                    oldPane?.renderLastImage();
                    newPane?.renderLastImage();
                }
                newPane.onWindowLeftMouseDown(s, e);
            }
        }
        /// <summary>
        /// The release goes to the selected pane, which was set on press, and not to whatever pane
        /// is under the cursor now.
        /// </summary>
        private void onScreenMouseLeftButtonUp(object s, System.Windows.Input.MouseButtonEventArgs e) {
            if(Mouse.Captured == Owner)
                Mouse.Capture(null);

            Point pt = e.GetPosition(Owner);
            Profile.printScreen(3, "screen mouse left up   {0}", pt);

            CameraPane newPane = SelectedPane;
            newPane?.onWindowLeftMouseUp(s, e);
        }
        private void onScreenMouseRightButtonDown(object s, System.Windows.Input.MouseButtonEventArgs e) {
            if(Mouse.Captured != Owner) 
                Mouse.Capture(Owner);

            Point pt = e.GetPosition(Owner);
            Profile.printScreen(3, "screen mouse right down {0}", pt);

            // A right press selects the pane under the cursor before the context menu opens, so
            // the menu handlers that read _selectedIndex act on this pane.
            CameraPane oldPane = SelectedPane;
            CameraPane newPane = paneByPoint(pt);
            if (newPane != null) {
                if (newPane.index() != oldPane.index()) {
                    SelectedPane = newPane;
                    oldPane?.renderLastImage();
                    newPane?.renderLastImage();
                }
                newPane.onWindowRightMouseDown(s, e);
            }
        }
        private void onScreenMouseRightButtonUp(object s, System.Windows.Input.MouseButtonEventArgs e) {
            if(Mouse.Captured == Owner) 
                Mouse.Capture(null);

            Point pt = e.GetPosition(Owner);
            Profile.printScreen(3, "screen mouse right up   {0}", pt);

            // When the developer key is accepted, right-button-up toggles developer mode and the
            // pane never receives the event.
            if (Singleton<Preference>.get().AcceptDeveloperKey) {
                Singleton<Preference>.get().Screen.DeveloperMode = !Singleton<Preference>.get().Screen.DeveloperMode;
                Profile.printGeneral(3, "Preference Debug : {0}", Singleton<Preference>.get().Debug);
                bool developerMode = Singleton<Preference>.get().Screen.DeveloperMode;
                // Toggling developer mode starts or stops the profile timer, redraws all panes and
                // then notifies the parent through FnOnDevloperModeToggle.
                renderPerformanceProfile(developerMode);
            }
            else {
                CameraPane pane = SelectedPane;
                pane?.onWindowRightMouseUp(s, e);
            }
        }
        private void onScreenMouseMove(object s, System.Windows.Input.MouseEventArgs e) {
            Point pt = e.GetPosition(Owner);
            Profile.printScreen(1, "screen mouse move {0}", pt);

            // While any button is held, moves go to the selected pane, which was captured on
            // button-down, rather than to the pane under the cursor.
            if (e.LeftButton.pressed() || e.RightButton.pressed() || e.MiddleButton.pressed()) {
                SelectedPane?.onWindowMouseMove(s, e);
            }
            else {
                // Without buttons held, hover tracking follows the cursor.
                CameraPane oldPane = MouseOverPane;
                CameraPane newPane = paneByPoint(pt);

                if (oldPane != newPane) {
                    // The old pane gets its leave before the new pane gets its enter, and the move
                    // is then sent to the pane under the cursor.
                    MouseOverPane = newPane;
                    oldPane?.onWindowMouseLeave(s, e);
                    newPane?.onWindowMouseEnter(s, e);
                }
                newPane?.onWindowMouseMove(s, e);
            }
        }
        /// <summary>
        /// Entering the owner over a pane marks that pane as hovered; entering over a gap between
        /// panes does nothing but log.
        /// </summary>
        private void onScreenMouseEnter(object s, System.Windows.Input.MouseEventArgs e) {
            Point pt = e.GetPosition(Owner);
            CameraPane pane = paneByPoint(pt);
            if (pane != null) {
                MouseOverPane = pane;
                pane?.onWindowMouseEnter(s, e);
            }
            Profile.printScreen(1, "screen mouse enter {0}", pt);
        }
        private void onScreenMouseLeave(object s, System.Windows.Input.MouseEventArgs e) {
            Point pt = e.GetPosition(Owner);
            // The hover flag is cleared and the last hovered pane receives the leave.
            CameraPane pane = MouseOverPane;
            if (pane != null) {
                MouseOverPane = null;
                pane?.onWindowMouseLeave(s, e);
            }
            if (e.released()) {
                Mouse.OverrideCursor = null;
            }
            Profile.printScreen(1, "screen mouse leave {0}", pt);
        }
        private void onScreenGotFocus(object s, RoutedEventArgs e) {
            Point pt = Mouse.GetPosition(Owner);
            Profile.printScreen(-1, "screen got focus : mouse position {0}", pt);
        }
        private void onScreenLostFocus(object s, RoutedEventArgs e) {
            Point pt = Mouse.GetPosition(Owner);
            Profile.printScreen(-1, "screen lost focus : mouse position {0}", pt);

            // Losing focus drops any cursor override a pane may have set.
            Mouse.OverrideCursor = null;
        }
        /// <summary>
        /// Values that MOUSE_OPERATION.valid rejects, including the default -1, leave the selected
        /// pane's mode unchanged.
        /// </summary>
        public void setMouseOperation(int mo = -1) {
            CameraPane pane = SelectedPane;
            if (MOUSE_OPERATION.valid(mo)) {
                pane.MouseOperation = mo;
            }
        }

        /// <summary>
        /// Starts or stops the profile timer, redraws every pane under the lock, and then runs the
        /// parent's developer-mode callback, which may be null.
        /// </summary>
        public void renderPerformanceProfile(bool enable) {
            enablePerformanceProfile(enable);
            renderCameraPanes(true);

            Invoker.invoke(FnOnDevloperModeToggle);
        }

        protected CameraPane mouseOverPane(bool locked = false) {
            return _la.access( mouseOverPane, locked);
        }
        protected CameraPane mouseOverPane() {
            return _mouseOverPane;
        }
        protected void setMouseOverPane(CameraPane pane, bool locked = false) {
            _la.access(true,setMouseOverPane, pane, locked);
        }
        /// <summary>
        /// Setting the same pane again does nothing. Otherwise the old pane's MouseOver flag is
        /// cleared before the new pane's flag is set.
        /// </summary>
        protected void setMouseOverPane(CameraPane pane) {
            if(_mouseOverPane != pane) {
                CameraPane oldPane = _mouseOverPane;
                _mouseOverPane = pane;
                if(oldPane != null) {
                    oldPane.MouseOver = false;
                }
                if(pane != null) {
                    pane.MouseOver = true;
                }
            }

        }

        // "시스템 동작" 등의 개발자 옵션 메뉴 toggle시, 부모 Control에서 수행할 action(null 가능)
        public Action FnOnDevloperModeToggle {
            get => _fnOnDeveloperModeToggle;
            set => _fnOnDeveloperModeToggle = value;
        }

        public Func<Cursor> FnGetMouseCursor {
            get => _fnGetMouseCursor;
            set => _fnGetMouseCursor = value;
        }

        public Action<Cursor> FnSetMouseCursor {
            get => _fnSetMouseCursor;
            set => _fnSetMouseCursor = value;
        }

        public CameraPane MouseOverPane {
            get => mouseOverPane();
            set => setMouseOverPane(value);
        }
#endregion
        // Events
        public void initializeResizeEventHandler(Image owner) {
            if(owner!=null) {
                // With Stretch.None the image does not resize itself, so size changes are taken
                // from the parent Grid.
                if (owner.Stretch == Stretch.None) {
                    if (VisualTreeHelper.GetParent(owner) is Grid parent) {
                        parent.SizeChanged += onScreenSizeChanged;
                    }
                }
                else {
                    owner.SizeChanged += onScreenSizeChanged;
                }
                if(UseResizeTrigger) {
                    _resizeTrigger = new DispatcherTimer(
                            SurfaceResizeTriggerInterval,
                            DispatcherPriority.Normal,
                            onResizeTrigger, owner.Parent?.Dispatcher);
                }
            }
        }
        /// <summary>
        /// Stops the resize timer if it is running and drops it, so no tick runs after teardown.
        /// </summary>
        public void finalizeResizeEventHandler(Image owner) {
            if (owner != null) {
                if (owner.Stretch == Stretch.None) {
                    if (VisualTreeHelper.GetParent(owner) is Grid parent) {
                        parent.SizeChanged -= onScreenSizeChanged;
                    }
                }
                else {
                    owner.SizeChanged -= onScreenSizeChanged;
                }
                var trigger = _resizeTrigger;
                if(trigger != null) {
                    if (trigger.IsEnabled) {
                        trigger.Stop();
                    }
                    _resizeTrigger = null;
                }
            }
        }

        /// <summary>
        /// Without the trigger, every size change resizes the painter at once.
        /// </summary>
        private void onScreenSizeChanged(object s, SizeChangedEventArgs e) {
            Profile.printScreen(1, "screen size changed from ({0:R} x {1:R}) to ({2:R} X {3:R})", e.PreviousSize.Width, e.PreviousSize.Height, e.NewSize.Width, e.NewSize.Height);
            if (!UseResizeTrigger) {
                Size size = e.NewSize;
                if(!resize(size.Width,size.Height)) {
                    Profile.printScreen(-1, "Failed To Resize ScreenPane");
                }
            }
            else {
                var trigger = _resizeTrigger;
                if (trigger != null) {
                    Image img = _owner;
                    if (img != null) {
                        if (img.Stretch == Stretch.None) {
                            // During a live resize the image stretches the old back buffer. The
                            // timer tick restores Stretch.None and rebuilds at the final size.
                            img.Stretch = Stretch.Uniform;
                        }
                    }
                    if (trigger.IsEnabled) {
                        trigger.Stop();
                        // Restarting the timer re-arms _initialTimerCall, and onResizeTrigger
                        // ignores the tick while the flag was set. As a result, a burst of size
                        // changes only resizes after the flag has been consumed once.
                        _initialTimerCall.set(true);
                    }
                    // Start restarts the interval, so each new size change pushes the resize
                    // further back.
                    trigger.Start();
                }
            }
        }

        private void onResizeTrigger(object s, EventArgs e) {
            // set(false) returns the previous value. The first tick after arming only clears the
            // flag, and the next tick does the work.
            if (!_initialTimerCall.set(false)) {
                Profile.printScreen(-1, "onResizeTrigger");
                var trigger = _resizeTrigger;
                if (trigger != null) {
                    trigger.Stop();
                    Image img = _owner;
                    if (img != null) {
                        // Stretch.None is restored before the painter resets, so the rebuilt back
                        // buffer is shown at its own pixel size.
                        img.Stretch = Stretch.None;
                        if (img.Parent is Grid parent) {
                            double w = parent.ActualWidth;
                            double h = parent.ActualHeight;
                            if (!resize(w, h)) {
                                Profile.printScreen(-1, "resize from resize timer failed");
                            }
                        }
                    }
                    // The flag is set again so that the first tick of the next resize burst is
                    // skipped as well.
                    trigger.Stop();
                    _initialTimerCall.set(true);
                }
            }
        }
        /// <summary>
        /// Returns false, with nothing reset, when the owner is not visible.
        /// </summary>
        public bool resize(double w, double h) {
            // The size arguments are not used; the painter resets from its own owner size.
            return _owner.visible() && _painter.reset();
        }
        /// <summary>
        /// Read when the resize handler is installed and on each size change, so turning it on
        /// later does not create the timer.
        /// </summary>
        public bool UseResizeTrigger {
            get => _useResizeTrigger.toBool();
            set => _useResizeTrigger.set(value);
        }

        protected bool initializeLive() {
            return true;
        }
        protected void finalizeLive() {
        }

        public bool DisplayCovert {

            // The value is read through an sdk.BOOL conversion of the stored int.
            get => (bool)(sdk.BOOL)_displayCovert;
            // The value is changed only if the stored value is the opposite of the new one;
            // otherwise it is left as it is.
            set => Interlocked.CompareExchange(ref _displayCovert, (int)(sdk.BOOL)value, (int)(sdk.BOOL)!value);
        }

        /// <summary>
        /// The painter is sized from the parent Grid's floored actual size. If the owner's parent
        /// is not a Grid, the size stays at a default sdk.Size.
        /// </summary>
        protected bool initializePainter(Image owner) {
            bool ret = false;
            // This disposes any earlier painter so that a repeated initialization does not leak
            // the D3D device.
            _painter?.Dispose();
            sdk.Size size = new sdk.Size();
            System.Windows.Size originSize = new System.Windows.Size();
            if (owner.Parent is Grid parent) {
                double w = parent.ActualWidth;
                double h = parent.ActualHeight;
                originSize = new System.Windows.Size(w, h);
                size = originSize.floor().toSDKSize();
            }
            Profile.printScreen(-1, "initializePainter Size:{0} OriginSize:{1}", size, originSize);
            _painter = new PainterD3D9(owner, size, _fnOnOutOfMemory);
            if ((ret = _painter?.Initialized == true) == true) {
                // Hands rebuildScreen to the painter, and painter resources are created only after
                // the painter reports itself initialized.
                _painter.FnRebuildScreen = rebuildScreen;
                ret = createPainterResources();
            }
            return ret;
        }
        /// <summary>
        /// Fonts are released before textures. If either step fails, the painter is not disposed.
        /// </summary>
        protected void finalizePainter() {
            bool ret = finalizeFontResource();
            if (ret) ret=finalizeTextureResources();
            if (ret) _painter?.Dispose();
        }

        /// <summary>
        /// Order matters here. Device-bound textures and fonts are released first, then fn rebuilds
        /// the device, then a full GC finalizes stale resources, and only after that are resources
        /// recreated and the layout redrawn. If any step fails, the later steps are skipped.
        /// </summary>
        protected bool rebuildScreen(Func<bool> fn) {
            bool ret = false;
            // The screen lock is held for the whole rebuild.
            using (Lock.guard(true, null)) {
                ret = teardownPainterResources();

                if (ret) ret = Invoker.invoke<bool>(fn);
                else Profile.printPainter(-1, "rebuildScreen.teardownPainterResources failed");

                if (ret) {
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
                if (ret) ret = createPainterResources(reset: true);
                else Profile.printPainter(-1, "rebuildScreen.createPainterResources failed");

                if (ret) {
                    ret = refreshCurrentLayout();
                }
                else Profile.printPainter(-1, "rebuildScreen.refreshCurrentLayout failed");
            }
            return ret;
        }
        /// <summary>
        /// Creates the NO_SIGNAL texture and then the fonts. With reset, the background texture is
        /// then resized to the parent Grid's floored size; without a Grid parent that step is
        /// skipped and the result stays true.
        /// </summary>
        protected bool createPainterResources(bool reset = false) {
            bool ret = false;
            ret = initializeTextureResources();
            if(ret) ret = initializeFontResource();
            if (ret) {
                if (reset) {
                    var img = _owner;
                    if (img != null && img.Parent != null) {
                        if (img.Parent is Grid parent) {
                            double w = parent.ActualWidth;
                            double h = parent.ActualHeight;
                            sdk.Size size = new sdk.Size((float)w.floor(), (float)h.floor());
                            var painter = _painter;
                            if (painter != null)
                                ret = painter.resetBackgroundTexture(size, false, null);
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Lays out and renders at the parent Grid's floored size; returns false when the owner has
        /// no Grid parent.
        /// </summary>
        protected bool refreshCurrentLayout() {
            bool ret = false;
            var img = _owner;
            if (img?.Parent is Grid parent) {
                double w = parent.ActualWidth;
                double h = parent.ActualHeight;
                sdk.Size size = new sdk.Size((float)w.floor(), (float)h.floor());
                ret = refreshLayout(size);
            }
            return ret;
        }
        protected bool teardownPainterResources() {
            bool ret = false;

            // Textures are released before fonts, and the pane textures before the background and
            // internal buffers. The background texture is reset to null size.
            ret = finalizeTextureResources();
            if (ret) ret = finalizeFontResource();
            if (ret) {
                // Only visible panes have their textures reset, and each one under its own lock.
                _panes.forValues(pane => {  if(pane != null) {
                                                using (pane.Lock.guard(true, null)) {
                                                    pane.resetTexture();
                                                }
                                            }
                                    }, pane => pane.visible());
                var painter = _painter;
                if (painter != null) {
                    ret = painter.resetBackgroundTexture(null, false, null);
                    if (ret)
                        ret = painter.destroyInternalTextureBuffers();
                }
            }
            return ret;
        }
        /// <summary>
        /// The background texture is replaced under the painter's texture lock, while the layout
        /// refresh runs after that lock is released.
        /// </summary>
        protected bool resetBackground(double width, double height) {
            bool ret = false;
            sdk.Size size = new sdk.Size((float)width.floor(), (float)height.floor());
            // Rendering events are unsubscribed while the background texture is replaced, and
            // subscribed again afterwards even on failure.
            Invoker.invoke<bool>(FnSubscribeRenderingEvent,false);

            PainterD3D9 painter = _painter;
            if (painter != null) {
                using (painter.TextureLock.guard(true, null)) {
                    ret = painter.resetBackgroundTexture(size, false, null);
                }
                if (ret) {
                    ret = refreshLayout(size);
                }
            }

            Invoker.invoke<bool> (FnSubscribeRenderingEvent, true);
            return ret;
        }
        /// <summary>
        /// With no reservation the back buffer is staged directly; a missing painter gives false.
        /// </summary>
        public bool invalidate() {
            bool ret = false;
            // A reserved callback is used once. If it returns false, the back buffer is not staged
            // this time.
            Func<bool> reserved = Reference.nullify(ref _fnReservedRendering);
            if (reserved == null || Invoker.invoke<bool>(reserved)) {
                ret = _painter?.stageBackBuffer(invalidate: true) ?? false;
            }
            return ret;
        }

        /// <summary>
        /// Only the NO_SIGNAL image is created. The map is created on first use and kept across
        /// rebuilds, and the first failure stops the loop with false.
        /// </summary>
        protected bool initializeTextureResources() {
            RES_IMAGE[] textureIDs = new RES_IMAGE[] { 
                RES_IMAGE.NO_SIGNAL,
            };
            if (_resTexMap == null)
                _resTexMap = new Dictionary<RES_IMAGE, int>();
            bool ret = false;
            if (_resTexMap != null) {
                foreach (RES_IMAGE id in textureIDs) {
                    if ((ret = createTextureResource(id)) == false) break;
                }
            }
            return ret;
        }
        /// <summary>
        /// The bitmap is looked up by the numeric value of rid. A missing entry or a null bitmap
        /// returns false, and the texture is created at the bitmap's pixel size.
        /// </summary>
        protected bool createTextureResource(RES_IMAGE rid) {
            bool ret = false;
            Dictionary<int, System.Windows.Media.Imaging.BitmapImage> imgMap = Singleton<ResourceMap>.get().Images;
            if (imgMap?.ContainsKey((int)rid) == true) {
                System.Windows.Media.Imaging.BitmapImage bmp = imgMap[(int)rid];
                if (bmp != null) {
                    int texId = _painter.createTexture(bmp.pixelRect().toSDKRect().Size);
                    if (ret = PainterD3D9.ID.valid(texId)) {
                        // The id is recorded before drawing, so finalizeTextureResources can
                        // destroy the texture even if drawing into it fails.
                        _resTexMap[rid] = texId;
                        if (ret) {
                            ret = _painter.drawBitmapToTexture(bmp, texId);
                        }
                    }
                    else
                        Profile.printScreen(-1, "initializeTextureResources - texture creation failed");
                }
            }
            return ret;
        }
        protected bool finalizeTextureResources() {
            // A null map counts as already finalized. Only valid texture ids are destroyed, and a
            // later id's result overwrites an earlier one's.
            bool ret = _resTexMap == null;
            if (!ret) {
                foreach (RES_IMAGE key in _resTexMap.Keys) {
                    int texId = _resTexMap[key];
                    if (ret = PainterD3D9.ID.valid(texId)) {
                        if (ret) {
                            ret = _painter?.destroyTexture(texId) ?? false;
                        }
                        else {
                            Profile.printScreen(-1, "finalizeTextureResources texture destroying failed");
                            break;
                        }
                    }
                    else
                        Profile.printScreen(-1, "finalizeTextureResources invalid texture id");
                }
                // The map is only emptied and nulled when the last texture handled succeeded.
                if (ret)
                    Reference.nullify(ref _resTexMap).clear();
            }
            return ret;
        }
        protected bool initializeFontResource() {
            bool ret = false;
            // Font slots 0..5 are expected to be the six RES_FONT values handled in the switch.
            int[] indices = sdk.Range.by_count(RES_FONT.COUNT);
            // Font Resource (OSD Font) Allocation

            // Font Resource Load
            if (_resFontMap == null) {
                _resFontMap = new Dictionary<RES_FONT, PainterD3D9.FONT>();
            }
            if (_resFontMap != null) {
                foreach (int idx in indices) {
                    // Already-valid fonts are kept, so a second call only creates the missing or
                    // invalid ones. Any failure stops the loop and returns false.
                    if (!(ret = _resFontMap.ContainsKey((RES_FONT)idx) && _resFontMap[(RES_FONT)idx].Valid)) {
                        // Every font is built from a name and size in the screen preferences, with
                        // the same two further arguments for all six kinds.
                        PainterD3D9.FONT fnt = new PainterD3D9.FONT();
                        switch (idx) {
                            case RES_FONT.CHANNEL:
                                fnt = new PainterD3D9.FONT(
                                                    Singleton<Preference>.get().Screen.OSDTitleFontName,
                                                    Singleton<Preference>.get().Screen.OSDTitleFontSize,
                                                    4,
                                                    5);
                                break;
                            case RES_FONT.TIMESTAMP:
                                fnt = new PainterD3D9.FONT(
                                                    Singleton<Preference>.get().Screen.OSDTimeFontName,
                                                    Singleton<Preference>.get().Screen.OSDTimeFontSize,
                                                    4,
                                                    5);
                                break;
                            case RES_FONT.STATUS:
                                fnt = new PainterD3D9.FONT(
                                                    Singleton<Preference>.get().Screen.OSDStatusFontName,
                                                    Singleton<Preference>.get().Screen.OSDStatusFontSize,
                                                    4,
                                                    5);
                                break;
                            case RES_FONT.PROFILE:
                                fnt = new PainterD3D9.FONT(
                                                    Singleton<Preference>.get().Screen.OSDProfileFontName,
                                                    Singleton<Preference>.get().Screen.OSDProfileFontSize,
                                                    4,
                                                    5);
                                break;
                            case RES_FONT.FRAME_NUMBER:
                                fnt = new PainterD3D9.FONT(
                                                    Singleton<Preference>.get().Screen.OSDFrameNumberFontName,
                                                    Singleton<Preference>.get().Screen.OSDFrameNumberFontSize,
                                                    4,
                                                    5);
                                break;
                            case RES_FONT.WATERMARK:
                                fnt = new PainterD3D9.FONT(
                                                    Singleton<Preference>.get().Screen.OSDWatermarkFontName,
                                                    Singleton<Preference>.get().Screen.OSDWatermarkFontSize,
                                                    4,
                                                    5);
                                break;
                        }
                        // An invalid font leaves ret false, so the loop stops at this index and
                        // later fonts are not created.
                        if (fnt.Valid) {
                            ret = _painter?.initializeFont(ref fnt) ?? false;
                            if (ret) {
                                _resFontMap[(RES_FONT)idx] = fnt;
                            }
                        }
                        if (!ret) break;
                    }
                }
                if (!ret)
                    Profile.printPainter(-1, "initializeFontResource - Font Creation Failed");
            }
            return ret;
        }
        /// <summary>
        /// A null map counts as already finalized. Each font present in the map is released through
        /// the painter, and any failed release stops the loop.
        /// </summary>
        protected bool finalizeFontResource() {
            bool ret = _resFontMap == null;
            if (!ret) {
                int[] indices = sdk.Range.by_count(RES_FONT.COUNT);
                if (_resFontMap != null) {
                    foreach (int idx in indices) {
                        if (_resFontMap.ContainsKey((RES_FONT)idx)) {
                            PainterD3D9.FONT fnt = _resFontMap[(RES_FONT)idx];
                            if (fnt.Valid) {
                                ret = _painter?.finalizeFont(ref fnt) ?? false;
                            }
                            if (!ret) break;
                        }
                    }
                    // The map is emptied and nulled only when the finalization ended with success.
                    if (ret) {
                        Reference.nullify(ref _resFontMap).clear();
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// The file name is appended directly to CapturePath, so the path needs its own trailing
        /// separator. The saved image is the painter's background texture, which holds the whole
        /// screen.
        /// </summary>
        public bool capture(string path = null) {
            if(string.IsNullOrEmpty(path)) {
                // The timestamp plus the tick count keeps names unique for captures taken within
                // the same second.
                path = Singleton<Preference>.get().Screen.CapturePath + string.Format("SCREEN_{0}_{1}.bmp", DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss"), DateTime.Now.Ticks);
            }
            return _painter?.saveTexture(_painter.BackgroundTextureId, path) ?? false;
        }

        /// <summary>
        /// The pane at idx saves its own view to the path; a null pane gives false.
        /// </summary>
        public bool capturePane(int idx, string path = null) {
            if (_panes == null) return false;
            return _panes[idx]?.savePane(path) ?? false;
        }
        public bool captureSelectedPane(string path = null) {
            if (_panes == null) return false;
            return SelectedPane?.savePane(path) ?? false;
        }
        /// <summary>
        /// Saves the last image the pane rendered, which can differ from what capturePane writes.
        /// </summary>
        public bool saveLastImage(int idx, string path = null) {
            if (_panes == null) return false;
            return _panes[idx]?.saveLastRenderedImage(path) ?? false;
        }
        public bool saveLastImage(string path= null) {
            if (_panes == null) return false;
            return SelectedPane?.saveLastRenderedImage(path) ?? false;
        }
        public Dictionary<RES_IMAGE, int> Resources { get => _resTexMap; }
        public Dictionary<RES_FONT, PainterD3D9.FONT> FontResources { get => _resFontMap; }
        public Action FnOnOutOfMemory { 
            get => _fnOnOutOfMemory; 
            set => _fnOnOutOfMemory = value;
        }
        public PainterD3D9 Painter { get => _painter; }

        /// <summary>
        /// The interval is read from preferences once, when the timer is created.
        /// </summary>
        protected bool initializeProfile(bool start = false) {
            _perfTimer = new System.Timers.Timer();
            _perfTimer.Interval = (double)Singleton<Preference>.get().Screen.ProfileInterval;
            _perfTimer.Elapsed += onPerfTimerTick;
            // The timer is created stopped and only runs when developer mode was on at startup or
            // is toggled later.
            _perfTimer.Stop();
            if (start) _perfTimer.Start();
            return (_perfTimer != null);
        }
        /// <summary>
        /// The timer is stopped and dropped; the Elapsed subscription goes with it.
        /// </summary>
        protected bool finalizeProfile() {
            bool ret = false;
            if (_perfTimer != null) {
                if (_perfTimer.Enabled) _perfTimer.Stop();
                _perfTimer = null;
            }
            return ret;
        }
        /// <summary>
        /// Each pane gets the timer interval, so its figures are computed over the elapsed period,
        /// and the call passes locked: true.
        /// </summary>
        protected void calcPerformanceProfiles() {
            if (_panes != null && _panes.Count > 0) {
                for (int i = 0; i < _panes.Count; i++) {
                    _panes[i].calcPerformanceProfiles(_perfTimer.Interval, true);
                }
            }
        }
        public void enablePerformanceProfile(bool value, bool locked = false) {
            _la.access(true,enablePerformanceProfile, value, locked);
        }
        /// <summary>
        /// Nothing happens when the timer is already in the requested state. Profiles are reset
        /// before starting and after stopping, so figures cover only the time the timer was
        /// running.
        /// </summary>
        public void enablePerformanceProfile(bool value) {
            if(_perfTimer != null && _perfTimer.Enabled != value) {
                if(value) {
                    resetPerformanceProfiles();
                    _perfTimer.Start();
                }
                else {
                    _perfTimer.Stop();
                    resetPerformanceProfiles();
                }
            }
        }
        public void resetPerformanceProfiles(bool locked) {
            _la.access(resetPerformanceProfiles, locked);
        }
        /// <summary>
        /// Resets each pane's profile under that pane's lock, passing locked: true.
        /// </summary>
        public void resetPerformanceProfiles() {
            if (_panes != null && _panes.Count > 0) {
                for (int i = 0; i < _panes.Count; i++) {
                    _panes[i].resetPerformanceProfiles(locked: true);
                }
            }
        }
        protected void calcPerformanceProfiles(bool locked) {
            _la.access(calcPerformanceProfiles, locked);
        }
        /// <summary>
        /// System.Timers.Timer raises this on a thread-pool thread, so the profile calculation
        /// takes the screen lock.
        /// </summary>
        public void onPerfTimerTick(object sender, ElapsedEventArgs e) {
            calcPerformanceProfiles(locked: true);
        }
    }
}

/*
 * Shows a PrivacyContext's objects in a WPF view with two panes. One canvas holds a widget row for
 * each object. The other draws, for each object, horizontal bars over the frame ranges where it
 * has a valid mask, plus a vertical line at the current spot and a hover line with a time tooltip.
 * Frames map to x positions through tick arithmetic: a spot's tick distance from the cached first
 * tick is multiplied by a width per tick taken from the canvas width, and getFrameIndex reverses
 * this for mouse clicks. updateView is the main entry. CLEAR_AND_APPEND rebuilds everything from
 * the context through reflect; APPEND, REMOVE and UPDATE_EXISTING first change the context and
 * then patch the list, the dictionaries and the canvases in place. _objects, _elements and
 * _timelines must stay keyed by the same PrivacyObject instances, and each row's vertical position
 * comes from the object's index in _objects.
 */
using sdk;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Point = System.Windows.Point;

namespace solnevo
{
    /// <summary>
    /// Attaches to an existing ScrollViewer whose content is a Grid holding the element canvas and
    /// the timeline canvas. Host behaviour is reached through settable delegates: seeking, screen
    /// refresh, object editing, play mode and scroll-view height.
    /// </summary>
    public class ObjectView
    {
        public struct TRACKING_OBJECT
        {
            public const int MAX_COUNT = 5;
        }

        public struct VIEW_PORT
        {
            public const int DEFAULT_UNIT_COUNT = 5;
        }

        /// <summary>
        /// Int-backed operation code for updateView. The implicit conversions let the int constants
        /// be passed and compared directly, which is why updateView takes a plain int with
        /// CLEAR_AND_APPEND as its default.
        /// </summary>
        public struct UPDATE
        {
            public const int INVALID = -1;
            public const int CLEAR_AND_APPEND = 0;
            public const int APPEND = 1;
            public const int REMOVE = 2;
            public const int UPDATE_EXISTING = 3;
            public const int COUNT = 4;

            private int _value;

            public UPDATE(int value) => _value = value;

            /// <summary>
            /// create() yields INVALID (-1). updateView matches none of its change branches for
            /// that code and, when valid() rejects it, only redraws all timelines.
            /// </summary>
            public static UPDATE create() => new UPDATE(INVALID);

            public static implicit operator UPDATE(int value) => new UPDATE(value);
            public static implicit operator int(UPDATE p) => p._value;

            /// <summary>
            /// Validity is delegated to INDEX.valid with COUNT (4) as the bound; the four real
            /// codes are 0 to 3.
            /// </summary>
            public static bool valid(int value) => INDEX.valid(value, COUNT);
            public bool Valid => valid(_value);

            /// <summary>
            /// Readable form used in the log lines printed by updateView; any unknown code, INVALID
            /// included, prints as Invalid.
            /// </summary>
            public override string ToString()
            {
                string str = "Invalid";

                switch (_value)
                {
                    case CLEAR_AND_APPEND:
                        str = "clear and update";
                        break;
                    case APPEND:
                        str = "append";
                        break;
                    case REMOVE:
                        str = "remove";
                        break;
                    case UPDATE_EXISTING:
                        str = "update existing";
                        break;
                    default:
                        break;
                }

                return str;
            }
        }

        /// <summary>
        /// Window whose Dispatcher runs the context's selection callback; it has to be set whenever
        /// a context is passed to the constructor.
        /// </summary>
        private Window _owner;
        /// <summary>
        /// Content Grid of the scroll viewer. updateView sets its Height so the canvases grow with
        /// the object count, and row positions are measured against it for viewport checks.
        /// </summary>
        private Grid _canvasGrid;
        private Canvas _elementCanvas;
        private Canvas _timelineCanvas;
        /// <summary>
        /// Scroll viewer whose ExtentHeight sets the vertical span of both the current line and the
        /// hover line.
        /// </summary>
        private ScrollViewer _scrollView;
        private PrivacyContext _context;
        /// <summary>
        /// Host-supplied height of the visible scroll area, read through ScrollViewHeight when
        /// updateView sizes the grid.
        /// </summary>
        private Func<double> _fnGetScrollViewHeight;
        /// <summary>
        /// Host navigation callback called with the clicked spot; a false result is only logged.
        /// </summary>
        private Func<Spot, bool> _fnMoveTo;
        private Func<bool> _fnUpdateScreen;
        private Action _fnEditObject;
        /// <summary>
        /// Ordered object list; an object's index here decides its row's vertical position through
        /// VIEW_ELEMENT.top.
        /// </summary>
        private List<PrivacyObject> _objects;
        private Dictionary<PrivacyObject, ObjectViewElement> _elements;
        /// <summary>
        /// For each object, the drawn frame ranges; each range is paired with its begin cap, bar
        /// and end cap shapes on the timeline canvas.
        /// </summary>
        private Dictionary<PrivacyObject, SortedDictionary<IndexRange, List<Shape>>> _timelines;
        private Line _thumb;
        /// <summary>
        /// Hover line that follows the mouse over the timeline with a time tooltip; it is created
        /// on first hover.
        /// </summary>
        private Line _navThumb;
        /// <summary>
        /// Remembers a left press on the timeline, so a release only counts as a click when it
        /// follows one.
        /// </summary>
        private MouseButtonState _mouseButtonPrevState;
        /// <summary>
        /// Last valid spot given to the current line, reused when layout changes force a redraw.
        /// </summary>
        private Spot _lastSpot;
        /// <summary>
        /// Tick of the base spot, cached by reflect; x positions and click ticks are measured from
        /// it.
        /// </summary>
        private uint _firstTick;
        /// <summary>
        /// Pixels per tick; rewritten by updateWidthPerTick and again on every getTimeLineX call.
        /// </summary>
        private double _widthPerTick;
        /// <summary>
        /// Tick span from the base spot to the last spot, cached by reflect and used by
        /// getFrameIndex.
        /// </summary>
        private uint _tickAmount;
        private Func<int> _fnGetPlayMode;
        private Func<int, bool, bool> _fnSetPlayMode;
        /// <summary>
        /// Objects checked for tracking; checkTrackingObject keeps this list at most
        /// MaxTrackingObjectCount long.
        /// </summary>
        private List<PrivacyObject> _trackingObjects;
        private PrivacyObject _selectedObject;

        /// <summary>
        /// When update is true, the first updateView (CLEAR_AND_APPEND) runs here. It calls
        /// reflect, so it needs a valid context.
        /// </summary>
        public ObjectView(Window parent, ScrollViewer sv,
            PrivacyContext ctx = null, Func<double> fnGetScrollViewHeight = null,
            bool update = false)
        {
            // initData has to run before anything else, because resetData, reached through
            // updateView, clears _trackingObjects.
            initData();

            if (parent != null) _owner = parent;

            if (sv != null)
            {
                _scrollView = sv;
                // Extent height changes, such as rows being added or removed, redraw the current
                // line to its new length.
                _scrollView.ScrollChanged += onScrollViewScrollChanged;
                if (sv.HasContent)
                {
                    if (sv.Content is Grid gridCanvas)
                    {
                        _canvasGrid = gridCanvas;

                        // Layout contract: child 0 of the grid is the element canvas and child 1
                        // the timeline canvas. Any other order leaves the casts null or swaps the
                        // two roles.
                        UIElementCollection children = gridCanvas.Children;
                        _elementCanvas = children[0] as Canvas;
                        _timelineCanvas = children[1] as Canvas;
                        // The timeline canvas handlers provide click-to-seek and the hover line.
                        _timelineCanvas.SizeChanged += onTimelineCanvasSizeChanged;
                        _timelineCanvas.MouseDown += onTimeLineCanvasMouseDown;
                        _timelineCanvas.MouseMove += onTimeLineCanvasMouseMove;
                        _timelineCanvas.MouseUp += onTimeLineCanvasMouseUp;
                        _timelineCanvas.MouseEnter += onTimeLineCanvasMouseEnter;
                        _timelineCanvas.MouseLeave += onTimeLineCanvasMouseLeave;
                    }
                }
            }

            if (fnGetScrollViewHeight != null)
                Interlocked.Exchange(ref _fnGetScrollViewHeight, fnGetScrollViewHeight);

            _context = ctx;
            if (ctx != null)
            {
                // Lets the context push a selection into the view. The lambda runs synchronously
                // on the owner's dispatcher at Send priority and updates only the widgets
                // (viewOnly), so the context is not notified back. It scrolls only when the row
                // lies outside the viewport. Invoke returns object, hence the cast to bool.
                ctx.FnSetSelectedObject = (obj) => (bool)_owner.Dispatcher.Invoke(DispatcherPriority.Send, new Func<bool>(() => selectObject(obj, false, true) && scrollToObject(obj, true)));
            }

            // The collections are only built here with a valid context; otherwise reflect creates
            // them later.
            if (ctx.valid())
            {
                // Working copy of the context's objects; each object gets a widget and an empty
                // range map, both keyed by the same instance.
                _objects = ctx?.currentObjects().clone() ?? new List<PrivacyObject>();
                _elements = _objects?.transform(obj => createViewElement(obj), new Dictionary<PrivacyObject, ObjectViewElement>()) ?? new Dictionary<PrivacyObject, ObjectViewElement>();
                _timelines = _objects?.transform(obj => new SortedDictionary<IndexRange, List<Shape>>(), new Dictionary<PrivacyObject, SortedDictionary<IndexRange, List<Shape>>>()) ?? new Dictionary<PrivacyObject, SortedDictionary<IndexRange, List<Shape>>>();
            }

            // Placeholder current line; Y2 falls back to 2 when the element canvas has no layout
            // height yet. updateView drops this field before drawing, so updateCurrentThumb then
            // builds a stroked line and adds it to the timeline canvas.
            _thumb = new Line { X1 = 0, Y1 = 2, X2 = 0, Y2 = _elementCanvas?.ActualHeight > 0 ? _elementCanvas.ActualHeight - 2 : 2 };

            if (update) updateView();
        }

        /// <summary>
        /// Creates the row widget and subscribes this view to its tracking click, selection click
        /// and double click. Those handlers find the object through the widget's ObjectName, and
        /// Find returns the first object in _objects with that name.
        /// </summary>
        public ObjectViewElement createViewElement(PrivacyObject obj)
        {
            ObjectViewElement elem = new ObjectViewElement(obj);
            if (elem != null)
            {
                elem.TrackingWidget.PreviewClick += onObjectViewElementTrackingWidgetPreviewclick;
                elem.ObjectWidget.PreviewClick += onObjectViewElementObjectWidgetPreviewclick;
                elem.ObjectWidget.DoubleClicked += onObjectViewElementObjectWidgetDoubleClicked;
            }
            return elem;
        }

        /// <summary>
        /// Runs before the tracking box toggles, so IsChecked still holds the old state and true
        /// means the user is unchecking. Setting e.Handled cancels the toggle whenever the list
        /// change did not go through, which keeps the box and _trackingObjects in step.
        /// </summary>
        private void onObjectViewElementTrackingWidgetPreviewclick(object sender, MouseButtonEventArgs e)
        {
            bool bchecked = false;
            TrackingChecker checker = sender as TrackingChecker;
            if (checker != null)
            {
                PrivacyContext ctx = _context;
                if (ctx != null)
                {
                    bool checkable = true;
                    bool goingUnchecked = checker.IsChecked;
                    // The object is found by the widget's name, taking the first match in
                    // _objects.
                    PrivacyObject obj = _objects.Find(o => o.Name == checker.ObjectName);
                    if (goingUnchecked)
                    {
                        // During playback, unchecking is refused unless a last spot exists. At
                        // that spot's frame, if hasOnlyMaskAmongOthers reports true for this
                        // object against the tracked set, playback must switch to ANALYZE first,
                        // and unchecking goes ahead only if FnSetPlayMode succeeds. Otherwise it
                        // is allowed directly.
                        if (FnGetPlayMode.invoke() == PlayMode.PLAY)
                        {
                            checkable = false;
                            Spot spot = _lastSpot;
                            if (spot != null)
                            {
                                int fidx = ctx.frameIndex(spot);

                                bool bSetAnalysisMode = obj.hasOnlyMaskAmongOthers(fidx, ctx, _trackingObjects);
                                checkable = bSetAnalysisMode ? FnSetPlayMode.invoke(PlayMode.ANALYZE, bSetAnalysisMode) : true;
                            }
                        }
                    }
                    else
                    {
                        // Checking at the limit is refused with a message dialog rather than
                        // failing silently.
                        if (HasFullTrackingObjectsCount)
                        {
                            checkable = false;
                            new MessageWindow(_owner, Lang.ID.DELETE_TRACKING_OBJECT, Lang.ID.UNCHECK_OBJECT, Lang.ID.OK, Lang.ID.UNDO).ShowDialog();
                        }
                    }

                    if (checkable)
                    {
                        bchecked = goingUnchecked ? uncheckTrackingObject(obj) : checkTrackingObject(obj);
                    }
                    e.Handled = !bchecked;
                }
            }
        }

        /// <summary>
        /// Makes the selection boxes behave like radio buttons. Clicking an unchecked box selects
        /// that object and clears the previous object's box by hand. Clicking the checked box is
        /// swallowed, so one box stays checked.
        /// </summary>
        private void onObjectViewElementObjectWidgetPreviewclick(object sender, MouseButtonEventArgs e)
        {
            if (sender is ObjectChecker checker)
            {
                if (!checker.IsChecked)
                {
                    PrivacyObject before = _selectedObject;
                    PrivacyObject current = _objects.Find(o => o.Name == checker.ObjectName);

                    // With its default arguments this notifies the context and refreshes the
                    // screen, but leaves widgets alone; the click itself checks the new box.
                    bool bsel = selectObject(current);
                    if (bsel && before != null && _elements.at(before) is ObjectViewElement elem)
                    {
                        elem.ObjectWidget.IsChecked = false;
                    }
                    e.Handled = !bsel;
                }
                else
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// A double click on either the colour part or the name part of the widget opens the editor
        /// through the host's FnEditObject; clicks elsewhere are ignored.
        /// </summary>
        private void onObjectViewElementObjectWidgetDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            TextBlock textPart = e.OriginalSource as TextBlock;
            if (textPart != null)
            {
                // ColorBox clicked
                if (textPart.Name == "PART_ColorControl")
                {
                    Invoker.invoke(FnEditObject);
                }
                // Name clicked
                else if (textPart.Name == "PART_NameControl")
                {
                    Invoker.invoke(FnEditObject);
                }
            }
        }

        /// <summary>
        /// Only records that the left button went down on this canvas; the release handler
        /// completes the click.
        /// </summary>
        private void onTimeLineCanvasMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_timelineCanvas != null)
            {
                if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                {
                    _mouseButtonPrevState = System.Windows.Input.MouseButtonState.Pressed;
                }
            }
        }
        /// <summary>
        /// Each mouse move over an enabled timeline with a context moves the hover line and its
        /// tooltip to the pointer's x.
        /// </summary>
        private void onTimeLineCanvasMouseMove(object sender, MouseEventArgs e)
        {
            Canvas timelineCanvas = _timelineCanvas;
            if (timelineCanvas != null)
            {
                PrivacyContext ctx = _context;
                if (timelineCanvas.IsEnabled && ctx != null)
                {
                    Point position = e.GetPosition(timelineCanvas);
                    double offsetLen = position.X;
                    updateNavigatorThumb(offsetLen);
                }
            }

        }
        /// <summary>
        /// A left release that follows a recorded press counts as a click. The x becomes a frame
        /// index, and the host is asked to move there if the spot is valid, objects exist and the
        /// offset from the base index is valid.
        /// </summary>
        private void onTimeLineCanvasMouseUp(object sender, MouseButtonEventArgs e)
        {
            Canvas timelineCanvas = _timelineCanvas;
            if (timelineCanvas != null)
            {
                Point position = e.GetPosition(timelineCanvas);
                if (e.LeftButton == System.Windows.Input.MouseButtonState.Released && _mouseButtonPrevState == System.Windows.Input.MouseButtonState.Pressed)
                {
                    _mouseButtonPrevState = System.Windows.Input.MouseButtonState.Released;

                    double offsetLen = position.X - THUMB.MARGIN.LEFT;
                    PrivacyContext ctx = _context;
                    if (ctx != null)
                    {
                        // For example, with a usable width of 800, _tickAmount 4000 and x 200,
                        // getFrameIndex looks up the frame at _firstTick + 1000.
                        int fidx = getFrameIndex(offsetLen);

                        Spot spot = ctx.spotByIndex(fidx);
                        // The frame offset from the base index; the hover tooltip shows the same
                        // number.
                        int oidx = fidx - getBaseIndex();

                        if (spot.valid() && !ctx.CurrentObjects.empty() && oidx.valid())
                        {
                            if (!FnMoveTo.invoke(spot))
                            {
                                Profile.printGeneral(-1, "ObjectView FnMoveTo Failed {0}({1})", spot, fidx);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Closes the hover tooltip and takes the hover line off the canvas.
        /// </summary>
        private void onTimeLineCanvasIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Canvas timelineCanvas = _timelineCanvas;
            if (timelineCanvas != null)
            {
                _navThumb.setToolTipOpen(false, false).removeFrom(timelineCanvas);
            }
        }
        private void onTimeLineCanvasMouseEnter(object sender, MouseEventArgs e)
        {
            if (_timelineCanvas != null)
            {
                Point position = e.GetPosition(_timelineCanvas);
                PrivacyContext ctx = _context;
            }
        }
        /// <summary>
        /// Leaving the canvas closes the tooltip and removes the hover line, so it does not stay at
        /// the last pointer position.
        /// </summary>
        private void onTimeLineCanvasMouseLeave(object sender, MouseEventArgs e)
        {
            Canvas timelineCanvas = _timelineCanvas;
            if (timelineCanvas != null)
            {
                _navThumb.setToolTipOpen(false, false).removeFrom(timelineCanvas);
            }
        }

        /// <summary>
        /// Rebuilds all view data from the context. It clears everything, caches the tick origin
        /// and span, recreates widgets and empty range maps, and selects the first object. Canvas
        /// shapes are not touched here; updateView clears and redraws them afterwards.
        /// </summary>
        protected void reflect(PrivacyContext ctx)
        {
            resetData();

            if (ctx.valid())
            {
                // With a valid base index, the tick window runs from the base spot to the last
                // spot. Without one, the context's own FirstTick and TickAmount are cached
                // instead.
                int baseIdx = getBaseIndex();
                if (baseIdx.valid())
                {
                    Spot baseSpot = ctx.spotByIndex(baseIdx);
                    Spot lastSpot = ctx.lastSpot();
                    uint tickAmount = 0u;
                    // If either spot is invalid, the cached origin and span keep their previous
                    // values.
                    if (baseSpot.valid() && lastSpot.valid())
                    {
                        tickAmount = TICK.diff(baseSpot.Tick, lastSpot.Tick);
                        _firstTick = baseSpot.Tick;
                        _tickAmount = tickAmount;
                    }
                }
                else
                {
                    _firstTick = ctx?.FirstTick ?? uint.MaxValue;
                    _tickAmount = ctx?.TickAmount ?? 0u;
                }

                _objects = ctx?.currentObjects().clone() ?? new List<PrivacyObject>();
                _elements = _objects?.transform(obj => createViewElement(obj), new Dictionary<PrivacyObject, ObjectViewElement>()) ?? new Dictionary<PrivacyObject, ObjectViewElement>();
                _timelines = _objects?.transform(obj => new SortedDictionary<IndexRange, List<Shape>>(), new Dictionary<PrivacyObject, SortedDictionary<IndexRange, List<Shape>>>()) ?? new Dictionary<PrivacyObject, SortedDictionary<IndexRange, List<Shape>>>();

                // initial selection
                if (_objects.count() > 0)
                {
                    // Selects index 0 with widgets updated and the context notified; a failure
                    // means no object sits at index 0.
                    if (!selectObject(0, false))
                    {
                        Profile.printGeneral(-1, "ObjectView Initial Object Selection Failed");
                    }
                }
            }
        }

        /// <summary>
        /// Only runs for a valid camera stream spot. It rebuilds the full timeline of each passed
        /// object from its masks, then moves the current line to the spot.
        /// </summary>
        public void update(CameraStreamSpot css, List<PrivacyObject> objects = null)
        {
            if (css.valid())
            {
                objects.foreach_(obj => updateTimeLine(obj));

                updateCurrentThumb(((CameraSpot)css).Spot);
            }
        }

        /// <summary>
        /// Moves the current line to the spot. Then, for each object (all objects when none are
        /// passed), it locates the stored ranges around the current frame by binary search over the
        /// sorted keys. Each range in drawTargetRanges is drawn, and a failure is logged with the
        /// mask's validity.
        /// </summary>
        public void updateV2(CameraStreamSpot css, List<PrivacyObject> objects = null)
        {
            updateCurrentThumb(((CameraSpot)css).Spot);

            PrivacyContext ctx = _context;
            if (ctx != null)
            {
                int frameCount = ctx.FrameCount;

                // Falls back to the full object list when no subset is passed.
                objects = objects ?? _objects;
                objects.foreach_(obj =>
                {
                    int oidx = ctx.objectIndex(obj, true);
                    Spot spot = ((CameraSpot)css).Spot;
                    int fidx = ctx.frameIndex(spot, true);
                    RectF mask = ctx.mask(oidx, fidx);

                    List<IndexRange> drawTargetRanges = new List<IndexRange>();

                    IndexRange rng = new IndexRange(fidx);
                    int prevFidx = fidx - 1;
                    int nextFidx = fidx + 1;

                    // Snapshot of the keys in the SortedDictionary's order, which
                    // Array.BinarySearch requires.
                    IndexRange[] keys = _timelines.at(obj).Keys.ToArray();
                    if(prevFidx.valid(frameCount))
                    {
                        int iprev = Array.BinarySearch(keys, new IndexRange(prevFidx), new IndexRange.EndComparer());
                        // A negative result is the complement of the insertion point, so ~iprev is
                        // the first key sorting after the probe. It can equal keys.Length, which
                        // valid rejects.
                        if(iprev < 0) iprev = ~iprev;
                        if(iprev.valid(keys.Length))
                        {
                            IndexRange prev = keys.at(iprev);
                            prev.contains(prevFidx);
                        }
                    }
                    if (nextFidx.valid(frameCount))
                    {
                        int inext = Array.BinarySearch(keys, new IndexRange(nextFidx), new IndexRange.EndComparer());
                        if (inext < 0) inext = ~inext;
                        if (inext.valid(keys.Length))
                        {
                            IndexRange next = keys.at(inext);
                            next.contains(nextFidx);
                        }
                    }
                        
                    foreach (IndexRange range in drawTargetRanges)
                    {
                        if(!drawTimeLine(oidx, range))
                        {
                            Profile.printGeneral(-1, "failed timeline mask update on Object:{0}, Index:{1}, Draw:{2}", obj.Name, fidx, mask.valid());
                        }
                    }
                });
            }
        }
        /// <summary>
        /// Empties both canvases and all view data but keeps the canvases and scroll viewer
        /// attached, unlike reset.
        /// </summary>
        public void clear()
        {
            _elementCanvas.clear();
            _timelineCanvas.clear();
            resetData();
        }
        /// <summary>
        /// Removes only the drawn shapes; _timelines still holds the detached shapes and their
        /// ranges.
        /// </summary>
        public void clearTimeLine()
        {
            _timelineCanvas.clear();
        }

        /// <summary>
        /// Only extent height changes matter here: the current line spans the full extent, so
        /// adding or removing rows must stretch or shrink it.
        /// </summary>
        private void onScrollViewScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.ExtentHeightChange != 0)
            {
                updateCurrentThumb(_lastSpot);
            }
        }
        private void onScrollViewSizeChanged(object sender, SizeChangedEventArgs e)
        {

        }
        /// <summary>
        /// A width change rescales everything: width per tick is recomputed, every timeline is
        /// rebuilt at the new scale and the current line moves to its new x.
        /// </summary>
        private void onTimelineCanvasSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged)
            {
                double width = e.NewSize.Width - THUMB.MARGIN.LEFT;
                updateWidthPerTick(width);

                _ = updateTimeLines();
                _ = updateCurrentThumb(_lastSpot);
            }
        }

        /// <summary>
        /// Detaches from both canvases and the scroll viewer; afterwards, handlers that check these
        /// fields for null do nothing.
        /// </summary>
        public void reset()
        {
            Reference.nullify(ref _elementCanvas).clear();
            Reference.nullify(ref _timelineCanvas).clear();
            Reference.nullify(ref _scrollView);
        }

        public void initData()
        {
            _trackingObjects = new List<PrivacyObject>();
            _selectedObject = null;
        }

        /// <summary>
        /// Clears the tracking list, the selection and the object, widget and range collections. No
        /// widgets or shapes are removed from the canvases.
        /// </summary>
        public void resetData()
        {
            _trackingObjects.clear();
            Reference.nullify(ref _selectedObject);
            _timelines.clear();
            _objects.clear();
            _elements.clear();
        }

        /// <summary>
        /// Maps a spot to an x on the timeline canvas. The usable width is divided by the current
        /// tick span to give _widthPerTick, and the spot's tick distance from the cached _firstTick
        /// is multiplied by it. For example, width 800 and span 4000 give 0.2 per tick, so a spot
        /// 1000 ticks after the first lands at x 200. Returns -1 when the canvas has no width or
        /// the context is invalid; callers treat that as not drawable.
        /// </summary>
        protected double getTimeLineX(Spot spot)
        {
            double length = -1d;

            double totalWidth = _timelineCanvas.ActualWidth - THUMB.MARGIN.LEFT;
            if (totalWidth > 0d)
            {
                PrivacyContext ctx = _context;
                if (ctx.valid())
                {
                    uint tickAmount = 0u;
                    int baseIdx = getBaseIndex();
                    if (baseIdx.valid())
                    {
                        Spot baseSpot = ctx.spotByIndex(baseIdx);
                        Spot lastSpot = ctx.lastSpot();
                        // The span is recomputed from the context while the origin comes from the
                        // cache, so these log lines report when the cache and the context
                        // disagree.
                        if (baseSpot.valid() && lastSpot.valid())
                        {
                            tickAmount = TICK.diff(baseSpot.Tick, lastSpot.Tick);
                            if (_firstTick != baseSpot.Tick)
                            {
                                Profile.printGeneral(-1, "error !! first spot not properly cached!!");
                            }
                            if (_tickAmount != tickAmount)
                            {
                                Profile.printGeneral(-1, "error !! tick amount not properly cached!!");
                            }
                        }
                    }
                    else
                    {
                        tickAmount = ctx.TickAmount;
                    }

                    // Dividing by a zero span gives positive infinity for a positive width. The
                    // check below then passes, and the zero-span branch puts every spot at x 0.
                    _widthPerTick = totalWidth / tickAmount;
                    if (_widthPerTick > 0d)
                    {
                        if (tickAmount > 0)
                            length = TICK.diff(_firstTick, spot.Tick) * _widthPerTick;
                        else
                            length = 0;
                    }
                }
            }

            return length;
        }

        /// <summary>
        /// Inverse of getTimeLineX. The pointer's fraction of the usable width (both margins
        /// removed) scales _tickAmount; the result is rounded and added to _firstTick, and the
        /// context maps that tick to a frame index. It relies only on the cached origin and span.
        /// Returns -1 without a context or canvas.
        /// </summary>
        protected int getFrameIndex(double offsetLen)
        {
            int fidx = -1;

            PrivacyContext ctx = _context;
            if (ctx != null && _timelineCanvas != null)
            {
                double offset = offsetLen - THUMB.MARGIN.LEFT;
                double width = (_timelineCanvas.ActualWidth - THUMB.MARGIN.LEFT) - THUMB.MARGIN.RIGHT;

                // The rounded tick offset goes through toUInt64 and toUInt32 before being added,
                // so the sum is uint arithmetic.
                uint spotTick = _firstTick + (offset / width * _tickAmount).round().toUInt64().toUInt32();
                fidx = ctx.indexFromTick(spotTick);
            }

            return fidx;
        }

        /// <summary>
        /// Sets _widthPerTick from a given width, using the same span rule as getTimeLineX; a zero
        /// span keeps the previous value.
        /// </summary>
        protected void updateWidthPerTick(double width)
        {
            PrivacyContext ctx = _context;

            uint tickAmount = 0u;
            int baseIdx = getBaseIndex();
            if (baseIdx.valid())
            {
                Spot firstSpot = ctx.spotByIndex(baseIdx);
                Spot lastSpot = ctx.lastSpot();

                if (firstSpot.valid() && lastSpot.valid())
                {
                    tickAmount = TICK.diff(firstSpot.Tick, lastSpot.Tick);
                }
            }
            else
            {
                tickAmount = ctx.TickAmount;
            }

            if (ctx.valid() && tickAmount > 0)
            {
                _widthPerTick = width / tickAmount;
            }
        }

        /// <summary>
        /// Base frame index from the context, or 0 without one; the offsets shown in tooltips and
        /// checked on clicks are relative to it.
        /// </summary>
        public int getBaseIndex()
        {
            return _context?.baseIndex() ?? 0;
        }

        /// <summary>
        /// Draws the current line at the spot's x, from 2 below the top of the scroll extent to 2
        /// above its bottom. Returns true only when an x was computed, but any valid spot is still
        /// remembered in _lastSpot. A null or invalid spot takes the line off the canvas.
        /// </summary>
        protected bool updateCurrentThumb(Spot spot)
        {
            bool res = false;

            ScrollViewer outerScrollView = _scrollView;
            if(outerScrollView != null)
            {
                if (spot?.Valid == true)
                {
                    double xoffset = getTimeLineX(spot);
                    double ystart = THUMB.MARGIN.TOP;
                    double yend = outerScrollView.ExtentHeight - THUMB.MARGIN.BOTTOM;
                    if ((res = xoffset != -1d) == true)
                    {
                        if (_thumb != null)
                            _thumb.set(xoffset, ystart, xoffset, yend);
                        else if (_objects.Count > 0)
                            _thumb = new Line { StrokeThickness = THUMB.THICKNESS, Stroke = Invoker.invoke(Singleton<ResourceMap>.get().FnLookUpResource, "TimeLineCurrentBrush") as SolidColorBrush }.set(xoffset, ystart, xoffset, yend).addTo(_timelineCanvas);
                    }

                    _lastSpot = spot;
                }
                else
                {
                    _thumb.removeFrom(_timelineCanvas);
                }
            }

            return res;
        }

        /// <summary>
        /// Places the hover line at the pointer's x, spanning the same height as the current line.
        /// Its tooltip shows the spot's time as HH:mm:ss followed by the frame offset from the base
        /// index in parentheses. Returns false and draws nothing when there are no objects or the
        /// pointer maps to no valid spot or offset.
        /// </summary>
        protected bool updateNavigatorThumb(double x)
        {
            bool res = false;

            PrivacyContext ctx = _context;
            ScrollViewer outerScrollView = _scrollView;
            Canvas timelineCanvas = _timelineCanvas;

            if (ctx != null&& outerScrollView != null && timelineCanvas != null && !ctx.CurrentObjects.empty())
            {
                double ystart = THUMB.MARGIN.TOP;
                double yend = outerScrollView.ExtentHeight - THUMB.MARGIN.BOTTOM;

                int oldFidx = getFrameIndex(x - THUMB.MARGIN.LEFT);
                int oldOidx = oldFidx - getBaseIndex();

                Spot spot = ctx.spotByIndex(oldFidx);
                if ((res = spot.valid() && oldOidx.valid()))
                {
                    if (_navThumb == null)
                        _navThumb = new Line { StrokeThickness = THUMB.THICKNESS, Stroke = Invoker.invoke(Singleton<ResourceMap>.get().FnLookUpResource, "TimeLineNavigatorBrush") as SolidColorBrush };

                    ToolTip tooltip = _navThumb.ToolTip as ToolTip;
                    if (tooltip == null)
                    {
                        tooltip = new ToolTip();
                        // Zero delays let the tooltip appear immediately instead of waiting on
                        // hover timing.
                        tooltip.setInitialShowDelay(0).setBetweenShowDelay(0);
                    }

                    if (tooltip != null)
                    {
                        tooltip.setContent($"{((DateTime)spot.Time).ToString("HH:mm:ss")}({oldOidx})").attachTo(_navThumb);
                    }

                    // The tooltip is forced open on each move so it stays with the line.
                    _navThumb.addTo(timelineCanvas).set(x, ystart, x, yend).setToolTipOpen(true, true);

                }
            }

            return res;
        }

        /// <summary>
        /// Adds one range as a separate entry with no merging of neighbours. Both ends must be
        /// valid frame indices and the object must have a range map; otherwise nothing is drawn and
        /// false is returned.
        /// </summary>
        protected bool drawTimeLine(int oidx, IndexRange irng)
        {
            bool res = false;

            if (irng != null)
                res = drawTimeLine(oidx, irng.Begin, irng.End);

            return res;
        }

        protected bool drawTimeLine(int oidx, int bidx, int eidx)
        {
            bool res = false;

            if (_context != null)
            {
                int frameCount = _context.FrameCount;
                if (bidx.valid(frameCount) && eidx.valid(frameCount))
                {
                    PrivacyObject obj = _objects.atIndex(oidx);
                    SortedDictionary<IndexRange, List<Shape>> timeline = _timelines.at(obj);
                    Canvas timelineCanvas = _timelineCanvas;

                    if ((res = (timeline != null && timelineCanvas != null)) == true)
                    {
                        IndexRange rng = new IndexRange(bidx, eidx);

                        // createShapes both builds the three shapes and adds them to the canvas,
                        // so the map entry and the visible bar appear together.
                        timeline.add(rng, createShapes(oidx, rng, null, timelineCanvas));
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Checks the same preconditions as drawTimeLine and reports whether they hold; no shapes
        /// are removed.
        /// </summary>
        protected bool eraseTimeLine(int oidx, IndexRange irng)
        {
            bool res = false;

            if (irng != null)
                res = eraseTimeLine(oidx, irng.Begin, irng.End);

            return res;
        }
        protected bool eraseTimeLine(int oidx, int bidx, int eidx)
        {
            bool res = false;

            if (_context != null)
            {
                int nFrames = _context.FrameCount;
                if (bidx.valid(nFrames) && eidx.valid(nFrames))
                {
                    PrivacyObject obj = _objects.atIndex(oidx);
                    SortedDictionary<IndexRange, List<Shape>> timeline = _timelines.at(obj);
                    Canvas timelineCanvas = _timelineCanvas;

                    res = timeline != null && timelineCanvas != null;
                }
            }

            return res;
        }

        /// <summary>
        /// Adds (draw) or removes (!draw) the frame range [bidx, eidx] in an object's sorted range
        /// map. When drawing, neighbours that overlap or touch rng are removed with their shapes
        /// and folded into rng. When erasing, they are cut back around rng. Whatever rng remains at
        /// the end is drawn as one new entry. Two binary searches over the key snapshot find ibegin
        /// with BeginComparer and iend with EndComparer. In the sketches below, o and x mark
        /// existing frames and * the input.
        /// </summary>
        protected bool drawTimeLineV2(int oidx, int bidx, int eidx, bool draw = true)
        {
            bool res = false;

            if (_context != null)
            {
                int nFrames = _context.FrameCount;
                if (bidx.valid(nFrames) && eidx.valid(nFrames))
                {
                    PrivacyObject obj = _objects.atIndex(oidx);
                    SortedDictionary<IndexRange, List<Shape>> timeline = _timelines.at(obj);
                    Canvas canvas = _timelineCanvas;

                    if ((res = (timeline != null && _timelineCanvas != null)) == true)
                    {
                        IndexRange rng = new IndexRange(bidx, eidx);
                        IndexRange[] ranges = timeline.Keys.ToArray();
                        int ibegin = Array.BinarySearch(ranges, rng, new IndexRange.BeginComparer());
                        int iend = Array.BinarySearch(ranges, rng, new IndexRange.EndComparer());

                        // Negative results are complements of insertion points. An index equal to
                        // ranges.Length means no entry sorts at or after rng, and the matching
                        // range is then null.
                        if (ibegin < 0) ibegin = ~ibegin;
                        if (iend < 0) iend = ~iend;

                        bool invalid1 = !ibegin.valid(ranges.Length);
                        bool invalid2 = !iend.valid(ranges.Length);

                        IndexRange beginRange = invalid1 ? null : ranges[ibegin];
                        IndexRange endRange = invalid2 ? null : ranges[iend];

                        // When no range sorts at or after rng, no neighbour is touched and rng is
                        // added as given.
                        if (!invalid1)
                        {
                            // Case 1: rng ends before beginRange starts, so only the previous
                            // entry can overlap it.
                            if (rng.End < beginRange.Begin)
                            {
                                if (ibegin > 0)
                                {
                                    int iprev = ibegin - 1;
                                    IndexRange prevRange = ranges[iprev];
                                    // rng ends inside prevRange. Erasing splits prevRange around
                                    // rng: for prevRange [0,9] and rng [4,6], the entries [0,3]
                                    // and [7,9] replace it, and nothing further is drawn.
                                    if (rng.End <= prevRange.End)
                                    {
                                        if (!draw)
                                        {
                                            timeline.at(prevRange).foreach_((shp) => shp.removeFrom(canvas));
                                            timeline.remove(prevRange);

                                            IndexRange newBeginRange = new IndexRange(prevRange.Begin, rng.Begin - 1);
                                            timeline.add(newBeginRange, createShapes(oidx, newBeginRange, brush: null, canvas));
                                            if (rng.End < prevRange.End)
                                            {
                                                IndexRange newEndRange = new IndexRange(rng.End + 1, prevRange.End);
                                                timeline.add(newEndRange, createShapes(oidx, newEndRange, brush: null, canvas));
                                            }
                                            rng = null;
                                        }
                                        // o o o o o x x o o o
                                        //           * * *
                                    }
                                    else if (rng.Begin <= prevRange.End)
                                    {
                                        if (draw)
                                        {
                                            timeline.at(prevRange).foreach_((shp) => shp.removeFrom(canvas));
                                            timeline.remove(prevRange);

                                            rng = prevRange.join(rng);
                                        }
                                        // o o o x x o o o o o o
                                        //     * * * * *
                                    }
                                    else
                                    {
                                        // Drawing a range that starts right after prevRange fuses
                                        // the two: prevRange [0,4] and rng [5,7] become [0,7].
                                        if (draw && prevRange.End + 1 == rng.Begin)
                                        {
                                            timeline.at(prevRange).foreach_((shp) => shp.removeFrom(canvas));
                                            timeline.remove(prevRange);

                                            rng = new IndexRange(prevRange.Begin, rng.End);

                                            // o o o x x o o o o o o
                                            //        objradius
                                            // o o o x x x x o o o o
                                            //   *****
                                        }
                                    }
                                }
                                // Separately, a drawn range that ends right before beginRange
                                // absorbs it: rng [0,7] and beginRange [8,12] give [0,12].
                                if (draw && rng.End + 1 == beginRange.Begin)
                                {
                                    timeline.at(beginRange).foreach_((shp) => shp.removeFrom(canvas));
                                    timeline.remove(beginRange);
                                    // o o o * * x x o o o o
                                    //           *
                                    // o o o * * o o o o o o

                                    rng = new IndexRange(rng.Begin, beginRange.End);
                                }
                            }
                            else if (rng.End <= beginRange.End)
                            {
                                // Drawing extends rng to beginRange's end and drops beginRange;
                                // rng [3,6] and beginRange [5,9] give [3,9].
                                if (draw)
                                {
                                    // o o o o o x x o o o o
                                    //         * * /
                                    // o o o o o * * o o o o

                                    rng = new IndexRange(rng.Begin, beginRange.End);
                                    timeline.at(beginRange).foreach_((shp) => shp.removeFrom(canvas));
                                    timeline.remove(beginRange);
                                }
                                else if (rng.End == beginRange.End)
                                {
                                    timeline.at(beginRange).foreach_((shp) => shp.removeFrom(canvas));
                                    timeline.remove(beginRange);

                                    rng = null;
                                }
                                else
                                {
                                    // o o o o o x x o o o o
                                    //         * * o o o o
                                    timeline.at(beginRange).foreach_((shp) => shp.removeFrom(canvas));
                                    timeline.remove(beginRange);

                                    // When erasing, the tail of beginRange after rng survives: rng
                                    // [3,6] over beginRange [5,9] leaves [7,9].
                                    rng = new IndexRange(rng.End + 1, beginRange.End);
                                }
                            }
                            else if (invalid2)
                            {
                                ranges.for_(ibegin, ranges.Length - 1, (r) =>
                                {
                                    timeline.at(r).foreach_((shp) => shp.removeFrom(canvas));
                                    timeline.remove(r);
                                });
                                if (!draw) rng = null;
                            }
                            else if (rng.End == endRange.End)
                            {
                                // o o o o o x x o o o o
                                //       o o o * * *
                                ranges.for_(ibegin, iend, (r) =>
                                {
                                    timeline.at(r).foreach_((shp) => shp.removeFrom(canvas));
                                    timeline.remove(r);
                                });
                                if (!draw) rng = null;
                            }
                            else
                            {
                                // Case 5: the entries from ibegin up to the one before endRange
                                // are dropped. endRange is then merged if it touches or overlaps
                                // rng when drawing, trimmed to the part after rng.End when
                                // erasing, or otherwise left as it is.
                                ranges.for_(ibegin, iend - 1, (r) =>
                                {
                                    timeline.at(r).foreach_((shp) => shp.removeFrom(canvas));
                                    timeline.remove(r);
                                });
                                // For rng [2,8] and endRange [9,12], 9 <= 9, so drawing yields
                                // [2,12].
                                if (draw && endRange.Begin <= rng.End + 1)
                                {
                                    timeline.at(endRange).foreach_((shp) => shp.removeFrom(canvas));
                                    timeline.remove(endRange);
                                    rng = new IndexRange(rng.Begin, endRange.End);
                                }
                                else if (!draw && endRange.Begin <= rng.End)
                                {
                                    timeline.at(endRange).foreach_((shp) => shp.removeFrom(canvas));
                                    timeline.remove(endRange);
                                    // Erasing rng [2,10] over endRange [9,12] leaves [11,12].
                                    rng = new IndexRange(rng.End + 1, endRange.End);
                                }
                                else if (!draw)
                                {
                                    rng = null;
                                }
                            }
                        }
                        // Whatever rng remains, whether merged, trimmed or unchanged, becomes one
                        // new entry with fresh shapes.
                        if (rng != null)
                        {
                            List<Shape> shapes = createShapes(oidx, rng, null, canvas);
                            timeline.add(rng, shapes);
                        }
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Repositions and restyles an existing three-shape set (begin cap, bar, end cap) for a
        /// range instead of recreating it. Returns false unless the object exists, the context is
        /// valid and exactly three shapes are passed.
        /// </summary>
        protected bool updateShapes(int oidx, IndexRange rng, List<Shape> shapes, Brush brush = null)
        {
            return updateShapes(oidx, rng.Begin, rng.End, shapes, brush);
        }
        protected bool updateShapes(int oidx, int bidx, int eidx, List<Shape> shapes, Brush brush = null)
        {
            bool res = false;

            PrivacyObject obj = _objects.at(oidx);
            PrivacyContext ctx = _context;
            if ((res = (obj != null && ctx.valid() && shapes?.Count == 3)) == true)
            {
                // Brushes are cached per colour in the shared ResourceMap, so rows of the same
                // colour share one brush and restrokeTimeLine can later look it up by colour.
                if (brush == null)
                {
                    if (Singleton<ResourceMap>.get().ColorBrushes.contains(obj.Color))
                    {
                        brush = Singleton<ResourceMap>.get().ColorBrushes.get(obj.Color);
                    }
                    else
                    {
                        brush = new SolidColorBrush(obj.Color.toColor());
                        Singleton<ResourceMap>.get().ColorBrushes.set(obj.Color, brush);
                    }
                }

                Spot beginSpot = ctx.spotByIndex(bidx);
                Spot endSpot = ctx.spotByIndex(eidx);

                double beginX = getTimeLineX(beginSpot);
                double endX = getTimeLineX(endSpot);

                // Bars sit 12 below the top of the object's row. Shapes therefore follow
                // VIEW_ELEMENT.top and must be shifted when rows move.
                double yTop = VIEW_ELEMENT.top(oidx) + 12d;

                if ((res = shapes != null) == true)
                {
                    // begin cap
                    if (shapes[0] is Rectangle rbegin && res)
                    {
                        rbegin.StrokeThickness = TIMELINE.THICKNESS;
                        rbegin.Stroke = brush;
                        rbegin.Width = TIMELINE.CAP_WIDTH;
                        rbegin.Height = TIMELINE.CAP_HEIGHT;
                        // Here each cap sits above the bar with its bottom edge on the bar line,
                        // centred horizontally on the bar's end.
                        double beginYmargin = yTop - TIMELINE.CAP_HEIGHT;
                        double beginXmargin = beginX - TIMELINE.CAP_WIDTH / 2;
                        rbegin.setLeftTop(beginXmargin, beginYmargin);
                    }

                    // middle
                    if (shapes[1] is Line line)
                    {
                        line.StrokeThickness = TIMELINE.THICKNESS;
                        line.Stroke = brush;
                        line.set(beginX, yTop, endX, yTop);
                    }

                    // end cap
                    if (shapes[2] is Rectangle rend)
                    {
                        rend.StrokeThickness = TIMELINE.THICKNESS;
                        rend.Stroke = brush;
                        rend.Width = TIMELINE.CAP_WIDTH;
                        rend.Height = TIMELINE.CAP_HEIGHT;
                        double endYmargin = yTop - TIMELINE.CAP_HEIGHT;
                        double endXmargin = endX - TIMELINE.CAP_WIDTH / 2;

                        rend.setLeftTop(endXmargin, endYmargin);
                    }
                }
            }

            return res;
        }

        protected List<Shape> createShapes(int oidx, IndexRange rng, Brush brush = null, Canvas canvas = null)
        {
            return createShapes(oidx, rng.Begin, rng.End, brush, canvas);
        }
        /// <summary>
        /// Builds the begin cap, bar and end cap for a range in that order, which is the order
        /// updateShapes expects. It adds them to the canvas when one is given. Returns null when no
        /// object sits at oidx or the context is invalid.
        /// </summary>
        protected List<Shape> createShapes(int oidx, int bidx, int eidx, Brush brush = null, Canvas canvas = null)
        {
            List<Shape> shapes = null;

            PrivacyObject obj = _objects.at(oidx);
            PrivacyContext ctx = _context;
            if (obj != null && ctx.valid())
            {
                if (brush == null)
                {
                    if (Singleton<ResourceMap>.get().ColorBrushes.contains(obj.Color))
                    {
                        brush = Singleton<ResourceMap>.get().ColorBrushes.get(obj.Color);
                    }
                    else
                    {
                        brush = new SolidColorBrush(obj.Color.toColor());
                        Singleton<ResourceMap>.get().ColorBrushes.set(obj.Color, brush);
                    }
                }

                Spot beginSpot = ctx.spotByIndex(bidx);
                Spot endSpot = ctx.spotByIndex(eidx);

                double beginX = getTimeLineX(beginSpot);
                double endX = getTimeLineX(endSpot);

                double yTop = VIEW_ELEMENT.top(oidx) + 12d;
                // Caps are centred on both ends of the bar. With CAP_WIDTH and CAP_HEIGHT of 3, a
                // bar end at x 200 gets a cap from x 198.5 to 201.5, reaching 1.5 above and below
                // the bar.
                double yBeginCap = yTop - TIMELINE.CAP_HEIGHT/2;
                double xBeginCap = beginX - TIMELINE.CAP_WIDTH/2;
                double xEndCap = endX - TIMELINE.CAP_WIDTH/2;
                double yEndCap = yBeginCap;

                shapes = new List<Shape>
                {
                    new Rectangle { StrokeThickness = TIMELINE.THICKNESS, Stroke = brush, Width = TIMELINE.CAP_WIDTH, Height = TIMELINE.CAP_HEIGHT }.setLeftTop(xBeginCap, yBeginCap),
                    new Line { StrokeThickness = TIMELINE.THICKNESS, Stroke = brush }.set(beginX, yTop, endX, yTop),
                    new Rectangle { StrokeThickness = TIMELINE.THICKNESS, Stroke = brush, Width = TIMELINE.CAP_WIDTH, Height = TIMELINE.CAP_HEIGHT }.setLeftTop(xEndCap, yEndCap)
                };
                if (canvas != null)
                {
                    shapes.foreach_(s => s.addTo(canvas));
                }
            }

            return shapes;
        }
        /// <summary>
        /// Moves every shape of a timeline up by one row height; used when a row above it is
        /// removed. Shapes without a left-top position stay where they are.
        /// </summary>
        protected bool shiftUpTimeLine(SortedDictionary<IndexRange, List<Shape>> timeline)
        {
            bool res = timeline?.Count > 0;
            if (res)
                timeline.foreach_(e => e.Value.foreach_(shp =>
                {
                    Point? lt = shp.getLeftTop();
                    if (lt != null)
                        shp.move(lt.Value.X, lt.Value.Y - VIEW_ELEMENT.SIZE.HEIGHT);
                }));

            return res;
        }

        protected bool shiftUpTimeLine(PrivacyObject obj)
        {
            bool res = false;

            SortedDictionary<IndexRange, List<Shape>> timeline = _timelines.at(obj);
            if (timeline != null)
            {
                res = shiftUpTimeLine(timeline);
            }

            return res;
        }

        protected bool shiftUpTimeLine(int oidx)
        {
            bool res = false;

            PrivacyObject obj = _objects.at(oidx);
            res = shiftUpTimeLine(obj);

            return res;
        }

        /// <summary>
        /// Re-applies each object's colour brush to all of its shapes.
        /// </summary>
        protected bool restrokeTimeLines()
        {
            bool res = _objects?.Count > 0;
            if (res)
                _objects.foreach_(obj => restrokeTimeLine(obj), obj => res = false);

            return res;
        }

        /// <summary>
        /// The brush is read from the shared colour cache, which createShapes and updateShapes fill
        /// when they first draw a colour.
        /// </summary>
        protected bool restrokeTimeLine(SortedDictionary<IndexRange, List<Shape>> timeline, sdk.Color color)
        {
            bool res = timeline?.Count > 0;
            if (res)
            {
                Brush brush = Singleton<ResourceMap>.get().ColorBrushes[color];
                timeline.foreach_(e =>
                {
                    List<Shape> shapes = e.Value;
                    // Entries whose shape list is null are skipped.
                    if (shapes == null) return;
                    shapes.foreach_(shp => shp.Stroke = brush);
                });
            }

            return res;
        }

        protected bool restrokeTimeLine(PrivacyObject obj)
        {
            bool res = false;

            SortedDictionary<IndexRange, List<Shape>> timeline = _timelines.at(obj);
            if (timeline != null && obj.Color != null)
            {
                res = restrokeTimeLine(timeline, obj.Color);
            }

            return res;
        }

        protected bool restrokeTimeLine(int oidx)
        {
            bool res = false;

            PrivacyObject obj = _objects.at(oidx);
            res = restrokeTimeLine(obj);

            return res;
        }

        protected bool scaleTimeLine(PrivacyObject obj, double ratio)
        {
            return scaleTimeLine(_timelines?.at(obj), ratio);
        }
        /// <summary>
        /// A ratio of exactly 1 changes nothing and returns false.
        /// </summary>
        protected bool scaleTimeLine(SortedDictionary<IndexRange, List<Shape>> timeline, double ratio)
        {
            bool res = timeline != null && ratio != 1d;
            if (res)
                timeline.foreach_(e => e.Value.foreach_(shp =>
                {
                    Point? lt = shp.getLeftTop();
                    if (lt != null)
                        shp.scale(ratio, 0).offset(lt.Value.X * ratio, 0);
                }));

            return res;
        }
        protected bool scaleTimeLines(double ratio)
        {
            bool res = _objects?.Count > 0;
            if (res)
                _objects.foreach_(obj => scaleTimeLine(obj, ratio), obj => res = false);

            return res;
        }
        /// <summary>
        /// Rebuilds an object's bars from its masks by walking the frames in runs. At each frame, a
        /// valid mask starts a covered run ending just before the next empty mask; an invalid one
        /// starts a gap ending at the next valid mask. A -1 from either lookup means the run
        /// reaches the last frame. For example, with 10 frames, if frame 2's mask is valid and
        /// greaterEmptyMaskIndex returns 6, frames 2 to 5 are drawn and the walk resumes at 6.
        /// </summary>
        public bool updateTimeLine(PrivacyObject obj, bool useDrawV1 = true)
        {
            bool res = false;

            if ((res = obj != null && _context.valid()))
            {
                // The object's position in _objects, which also fixes its row; drawTimeLine uses
                // it to find the object again.
                int oidx = _objects.findFirstIndexOf(obj);
                PrivacyContext ctx = _context;
                int fidx = 0;
                int frameCount = ctx.FrameCount;
                SortedDictionary<IndexRange, List<Shape>> timeline = _timelines.at(obj);
                Canvas timelineCanvas = _timelineCanvas;
                // With useDrawV1, stored shapes leave the canvas and the map is emptied first, so
                // the separate entries drawTimeLine adds do not pile onto old ones.
                if (timeline != null && timelineCanvas != null && useDrawV1)
                {
                    timeline.forValues(shapes => shapes.foreach_(shp => shp.removeFrom(timelineCanvas)), null).Clear();
                }

                while (fidx < frameCount)
                {
                    RectF mask = ctx.mask(oidx, fidx);
                    // A null mask stops the walk and makes the result false; bars already drawn
                    // stay.
                    if (mask != null)
                    {
                        int nextFidx = mask.valid() ? ctx.greaterEmptyMaskIndex(oidx, fidx) : ctx.greaterValidMaskIndex(oidx, fidx);
                        if (nextFidx == -1) nextFidx = frameCount;

                        if (mask.valid())
                        {
                            drawTimeLine(oidx, fidx, nextFidx - 1);
                        }

                        fidx = nextFidx;
                    }
                    else
                    {
                        res = false;
                        break;
                    }
                }
            }

            return res;
        }
        /// <summary>
        /// Rebuilds every object's bars; returns false only when there are no objects.
        /// </summary>
        protected bool updateTimeLines()
        {
            bool res = _objects?.Count > 0;
            if (res)
                _objects.foreach_(obj => updateTimeLine(obj));

            return res;
        }

        /// <summary>
        /// Applies one structural change and keeps the context, list, widgets, bars and layout in
        /// step. CLEAR_AND_APPEND reloads from the context and redraws all rows. APPEND, REMOVE and
        /// UPDATE_EXISTING first ask the context to add, remove or replace obj, and change the view
        /// only if it agrees. The return value is that context result, so it stays false for
        /// CLEAR_AND_APPEND.
        /// </summary>
        public bool updateView(int type = UPDATE.CLEAR_AND_APPEND, PrivacyObject obj = null, PrivacyObject prevObj = null)
        {
            bool res = false;

            if (type == UPDATE.CLEAR_AND_APPEND)
                reflect(_context);

            if (obj == null && type == UPDATE.REMOVE && type == UPDATE.UPDATE_EXISTING)
            {
                type = UPDATE.CLEAR_AND_APPEND;
            }

            // A full rebuild starts from empty canvases; the other types keep the existing widgets
            // and shapes.
            if (type == UPDATE.CLEAR_AND_APPEND)
            {
                _elementCanvas.clear();
                _timelineCanvas.clear();
            }
            // The current line is dropped on every call; updateCurrentThumb recreates it at the
            // end for the types that call it.
            Reference.nullify(ref _thumb).removeFrom(_timelineCanvas);
            int elemTopMargin = VIEW_ELEMENT.SIZE.HEIGHT;

            // APPEND counts obj before it joins _objects and REMOVE before it leaves, so the grid
            // height already fits the final count.
            int nCount = _objects?.Count ?? 0;
            if (type == UPDATE.APPEND) nCount++;
            else if (type == UPDATE.REMOVE && nCount > 0) nCount--;

            // Grid height is the row count times the row height plus 8, but never less than the
            // visible height. For 5 rows of 40, the content needs 208, so a 300-high view keeps
            // the grid at 300.
            float canvasHeight = nCount * elemTopMargin + 4f + 4f;
            double scrollViewHeight = ScrollViewHeight;
            if (canvasHeight < scrollViewHeight)
                _canvasGrid.Height = scrollViewHeight;
            else if (canvasHeight >= scrollViewHeight)
                _canvasGrid.Height = canvasHeight;

            // An appended row lands at the bottom, so the view scrolls there to show it.
            if (type == UPDATE.APPEND)
                _scrollView.ScrollToEnd();

            // Rows are placed in list order at VIEW_ELEMENT.top(index); a missing widget or failed
            // timeline is logged and the loop continues.
            if (type == UPDATE.CLEAR_AND_APPEND)
            {
                int nObjCount = _objects?.Count ?? 0;
                for (int oidx = 0; oidx < nObjCount; ++oidx)
                {
                    int x = (int)ELEMENT_CANVAS.MARGIN.LEFT;
                    double y = VIEW_ELEMENT.top(oidx);

                    PrivacyObject current = _objects.at(oidx);
                    if (_elements.at(current).setLeftTop(new Point(x, y)).addTo(_elementCanvas) == null)
                    {
                        Profile.printGeneral(-1, "ObjectView Op. {0} - no element for object {1}", type, current);
                        continue;
                    }
                    if (!updateTimeLine(current))
                    {
                        Profile.printGeneral(-1, "ObjectView Op. {0} - timeline update failed for object {1}", type, current);
                        continue;
                    }
                }
            }
            else if (type == UPDATE.APPEND)
            {
                // The context must accept the object first. Only then is it appended, given a
                // widget and an empty range map if it lacks them, placed in the new last row and
                // drawn.
                if (res = _context.addObject(obj))
                {
                    obj.addTo(_objects);
                    int oidx = _objects.lastIndex();
                    int x = (int)ELEMENT_CANVAS.MARGIN.LEFT;

                    if (oidx.valid())
                    {
                        double y = VIEW_ELEMENT.top(oidx);
                        if (!_elements.contains(obj))
                        {
                            ObjectViewElement elem = createViewElement(obj);
                            if (elem != null)
                                _elements.setAt(obj, elem);
                        }
                        if (!_timelines.contains(obj))
                        {
                            _timelines.setAt(obj, new SortedDictionary<IndexRange, List<Shape>>());
                        }

                        if (_elements.at(obj).setLeftTop(new Point(x, y)).addTo(_elementCanvas) == null)
                        {
                            Profile.printGeneral(-1, "ObjectView Op. {0} - no element for object {1}", type, obj);
                        }
                        else
                        {
                            // Whether a new object becomes selected is a user preference;
                            // selecting here updates widgets and notifies the context.
                            if (Singleton<Preference>.get().ObjectView.SelectObjectOnAdd)
                                selectObject(obj, false, false);

                            if (!updateTimeLine(obj))
                            {
                                Profile.printGeneral(-1, "ObjectView Op. {0} - timeline update failed for object {1}", type, obj);
                            }

                        }
                    }
                }
            }
            else if (type == UPDATE.REMOVE)
            {
                // After the context removes obj, each row from obj's index to the end is visited.
                // obj's widget and shapes leave the canvases, and each later row's widget and bars
                // move up one row height, so list indices and positions stay aligned.
                if (res = _context.removeObject(obj))
                {
                    int removeOidx = _objects.IndexOf(obj);
                    int last = _objects.lastIndex();
                    foreach (PrivacyObject pobj in _objects.subrange(removeOidx, last))
                    {
                        ObjectViewElement element = _elements.at(pobj);
                        SortedDictionary<IndexRange, List<Shape>> timeline = _timelines.at(pobj);
                        if (pobj.Equals(obj))
                        {
                            element.removeFrom(_elementCanvas);
                            timeline.forValues((shapes) => shapes.foreach_((shp) => shp.removeFrom(_timelineCanvas))).clear();
                        }
                        else
                        {
                            Point? at = element.getLeftTop(_elementCanvas);
                            if (at.has())
                            {
                                Point lt = at.value();
                                element.setLeftTop(lt.offset(0, -elemTopMargin));
                                shiftUpTimeLine(timeline);
                            }
                        }
                    }

                    // Drops obj from the list, both dictionaries and the tracking list in one
                    // chain.
                    obj.removeFrom(_objects).removeFrom(_elements).removeFrom(_timelines).removeFrom(_trackingObjects);
                    if (_selectedObject == obj)
                    {
                        // A removed selection passes to the object now at the same index, or to
                        // the new last object when the last one was removed. Removing index 1 of 3
                        // selects the former index 2; removing index 2 of 3 selects index 1.
                        int seloidx = removeOidx < last ? removeOidx : _objects.lastIndex();
                        PrivacyObject seloid = _objects.atIndex(seloidx);

                        // Cleared first so selectObject starts with no previous selection.
                        _selectedObject = null;
                        selectObject(seloid, false, false);
                    }
                }
            }
            else if (type == UPDATE.UPDATE_EXISTING)
            {
                // Replaces prevObj with a different obj at the same index. After the context
                // accepts the swap, the tracking entry, selection, widget and range map move over
                // to obj without a redraw. Bars are only restroked when the colour changed.
                if (prevObj != null && obj != null && prevObj != obj)
                {
                    if (res = _context.updateObject(prevObj, obj))
                    {
                        int oidx = _objects.IndexOf(prevObj);

                        _objects.setAt(oidx, obj);
                        // The tracking entry keeps its slot, so the tracked order is unchanged.
                        int tidx = _trackingObjects.IndexOf(prevObj);
                        if (tidx >= 0) _trackingObjects[tidx] = obj;
                        _selectedObject = obj;
                        // obj becomes the selection here whatever was selected before, so the
                        // context is told too.
                        _context.setSelectedObject(obj, false, true);

                        ObjectViewElement element = _elements.at(prevObj);
                        if (element != null)
                        {
                            prevObj.removeFrom(_elements);
                            _elements.setAt(obj, element);
                            using (element.guardDispatcher())
                            {
                                element.ObjectColor = obj.Color;
                                element.ObjectName = obj.Name;
                            }
                        }

                        SortedDictionary<IndexRange, List<Shape>> timeline = _timelines.at(prevObj);
                        if (timeline != null)
                        {
                            prevObj.removeFrom(_timelines);
                            _timelines.setAt(obj, timeline);

                            if (prevObj.Color != obj.Color)
                            {
                                restrokeTimeLine(obj);
                                FnUpdateScreen?.invoke();
                            }
                        }
                    }
                }
            }

            // Codes that UPDATE.valid rejects, such as INVALID, fall through every branch above
            // and only redraw all bars.
            if (!UPDATE.valid(type))
            {
                _ = updateTimeLines();
            }

            // Row positions changed for CLEAR_AND_APPEND and REMOVE, so the widgets lay out again.
            // For those types and for APPEND, the current line is redrawn at the last spot.
            if (type == UPDATE.CLEAR_AND_APPEND || type == UPDATE.REMOVE)
            {
                updateElementsLayout();
                _ = updateCurrentThumb(_lastSpot);
            }
            else if (type == UPDATE.APPEND)
            {
                _ = updateCurrentThumb(_lastSpot);
            }

            return res;
        }

        protected void updateElementsLayout()
        {
            _elements?.foreach_(kv => kv.Value.updateLayout());
        }

        /// <summary>
        /// A row is out of view when its top, in grid coordinates, is above the scroll offset or
        /// below the offset plus the viewport height minus the row's own height. With offset 100,
        /// viewport 300 and row height 40, tops from 100 to 360 count as in view.
        /// </summary>
        public bool isOutOfViewport(PrivacyObject obj)
        {
            bool res = false;

            ScrollViewer sv = _scrollView;
            if (_canvasGrid != null && sv != null)
            {
                ObjectViewElement elem = _elements.at(obj);
                if (elem != null)
                {
                    Point p0 = elem.TranslatePoint(new Point(0, 0), _canvasGrid);
                    double vpos = sv.VerticalOffset;
                    double vheight = sv.ViewportHeight;

                    res = p0.Y < vpos || p0.Y > vpos + vheight - elem.ActualHeight;
                }
            }

            return res;
        }

        /// <summary>
        /// Scrolls only as far as needed: a row above the view is brought to the top edge, and a
        /// row below it to the bottom edge. For example, a top of 400 with viewport 300 and row
        /// height 40 gives offset 140. Returns false when the row is unknown or no scroll was
        /// needed.
        /// </summary>
        public bool scrollTo(PrivacyObject obj)
        {
            bool res = false;

            ScrollViewer sv = _scrollView;
            if (_canvasGrid != null && sv != null)
            {
                ObjectViewElement elem = _elements.at(obj);
                if (elem != null)
                {
                    Point p0 = elem.TranslatePoint(new Point(0, 0), _canvasGrid);
                    double vpos = sv.VerticalOffset;
                    double vheight = sv.ViewportHeight;
                    double eheight = elem.ActualHeight;

                    res = true;
                    if (p0.Y < vpos)
                    {
                        sv.ScrollToVerticalOffset(p0.Y);
                    }
                    else if (p0.Y > vpos + vheight - eheight)
                    {
                        sv.ScrollToVerticalOffset(p0.Y - vheight + eheight);
                    }
                    else
                    {
                        res = false;
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Adds obj to the tracking list only if it is a known, untracked object and the limit from
        /// Preference has not been reached. dataOnly leaves the checkbox alone, as when a click
        /// toggles it itself; otherwise the box is set to match.
        /// </summary>
        public bool checkTrackingObject(PrivacyObject obj, bool dataOnly = true)
        {
            bool res = false;

            if (_objects.contains(obj) && !_trackingObjects.contains(obj) && _trackingObjects.count() < MaxTrackingObjectCount)
            {
                obj.addTo(_trackingObjects);
                if (!dataOnly)
                {
                    ObjectViewElement element = _elements.at(obj);
                    if (element != null)
                    {
                        element.TrackingWidget.IsChecked = true;
                    }
                }

                res = true;
            }

            return res;
        }

        /// <summary>
        /// Mirror of checkTrackingObject, without the limit check.
        /// </summary>
        public bool uncheckTrackingObject(PrivacyObject obj, bool dataOnly = true)
        {
            bool res = false;

            if (_objects.contains(obj) && _trackingObjects.contains(obj))
            {
                obj.removeFrom(_trackingObjects);
                if (!dataOnly)
                {
                    ObjectViewElement element = _elements.at(obj);
                    if (element != null)
                    {
                        element.TrackingWidget.IsChecked = false;
                    }
                }

                res = true;
            }

            return res;
        }

        public bool checkTrackingObject(int oidx, bool dataOnly = true)
        {
            bool res = false;

            PrivacyObject obj = _objects.at(oidx);
            if (obj != null)
            {
                res = checkTrackingObject(obj, dataOnly);
            }

            return res;
        }

        public bool uncheckTrackingObject(int oidx, bool dataOnly = true)
        {
            bool res = false;

            PrivacyObject obj = _objects.at(oidx);
            if (obj != null)
            {
                res = uncheckTrackingObject(obj, dataOnly);
            }

            return res;
        }

        /// <summary>
        /// Returns true in every case, null included. viewOnly skips notifying the context and
        /// refreshing the screen, for selections that come from the context itself. dataOnly skips
        /// moving the check mark between widgets.
        /// </summary>
        public bool selectObject(PrivacyObject obj, bool dataOnly = true, bool viewOnly = false)
        {
            PrivacyObject oldObj = _selectedObject;
            _selectedObject = obj;

            if (!viewOnly)
            {
                _context?.setSelectedObject(obj, false, true);
                FnUpdateScreen?.invoke();
            }

            if (!dataOnly)
            {
                ObjectViewElement elem = _elements.at(oldObj);
                if (elem != null)
                {
                    elem.ObjectWidget.IsChecked = false;
                }

                ObjectViewElement element = _elements.at(obj);
                if (element != null)
                {
                    element.ObjectWidget.IsChecked = true;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false only when no object sits at oidx.
        /// </summary>
        public bool selectObject(int oidx, bool dataOnly = true)
        {
            bool res = false;

            PrivacyObject obj = _objects.at(oidx);
            if (obj != null)
            {
                res = selectObject(obj, dataOnly);
            }

            return res;
        }

        /// <summary>
        /// With onOutOfViewPort set, only rows that are not fully visible are scrolled to, which is
        /// how the context's selection callback uses it.
        /// </summary>
        public bool scrollToObject(PrivacyObject obj, bool onOutOfViewPort = false)
        {
            if (onOutOfViewPort)
            {
                return isOutOfViewport(obj) && scrollTo(obj);
            }
            else
            {
                return scrollTo(obj);
            }
        }

        /// <summary>
        /// Lets an ObjectView be used wherever a ScrollViewer or UIElement is expected, such as
        /// when placing it in a layout; a null view converts to null.
        /// </summary>
        public static implicit operator ScrollViewer(ObjectView ov)
        {
            return ov?._scrollView;
        }
        public static implicit operator UIElement(ObjectView ov)
        {
            return ov?._scrollView;
        }

        public List<PrivacyObject> TrackingObjects => _trackingObjects;

        public PrivacyObject SelectedObject => _selectedObject;

        public List<PrivacyObject> Objects => _objects;

        /// <summary>
        /// Both limits are read from the Preference singleton on every access, so changes there
        /// apply at once.
        /// </summary>
        public int MaxTrackingObjectCount => Singleton<Preference>.get().ObjectView.MaxTrackingObjectCount;
        public int MaxObjectCountPerCamera => Singleton<Preference>.get().ObjectView.MaxObjectCountPerCamera;
        /// <summary>
        /// True only when the count equals the limit exactly; checkTrackingObject keeps the count
        /// from going past it.
        /// </summary>
        public bool HasFullTrackingObjectsCount => (_trackingObjects?.Count ?? 0) == MaxTrackingObjectCount;
        public int TrackingObjectsCount => _trackingObjects.count();
        public bool HasFullObjectCount => _objects.count() == MaxObjectCountPerCamera;

        /// <summary>
        /// Calls the host's height provider on every read.
        /// </summary>
        public double ScrollViewHeight => FnGetScrollViewHeight.invoke();
        public Func<double> FnGetScrollViewHeight { get => _fnGetScrollViewHeight; set => _fnGetScrollViewHeight = value; }

        /// <summary>
        /// Setting this draws the current line at the spot. The getter returns the last valid spot
        /// given, which does not change when an invalid spot is set.
        /// </summary>
        public Spot CurrentSpot
        {
            get => _lastSpot;
            set => updateCurrentThumb(value);
        }

        public Func<Spot, bool> FnMoveTo { get => _fnMoveTo; set => _fnMoveTo = value; }
        public Func<bool> FnUpdateScreen { get => _fnUpdateScreen; set => _fnUpdateScreen = value; }
        public Action FnEditObject { get => _fnEditObject; set => _fnEditObject = value; }
        public Func<int> FnGetPlayMode { get => _fnGetPlayMode; set => _fnGetPlayMode = value; }
        public Func<int, bool, bool> FnSetPlayMode { get => _fnSetPlayMode; set => _fnSetPlayMode = value; }

        /// <summary>
        /// All margins are zero, so widget rows start at x 0.
        /// </summary>
        protected struct ELEMENT_CANVAS
        {
            public struct MARGIN
            {
                public const double LEFT = 0;
                public const double TOP = 0;
                public const double RIGHT = 0;
                public const double BOTTOM = 0;
                public const double HORIZONTAL = 0;
                public const double VERTICAL = 0;
            }
        }

        protected struct TIMELINE_CANVAS
        {
            public struct MARGIN
            {
                public const double LEFT = 0;
                public const double TOP = 0;
                public const double RIGHT = 0;
                public const double BOTTOM = 0;
                public const double HORIZONTAL = 0;
                public const double VERTICAL = 0;
            }
        }

        /// <summary>
        /// Thumb lines are 1 wide and inset 2 from the top and bottom of the scroll extent;
        /// VERTICAL is the total inset of 4.
        /// </summary>
        protected struct THUMB
        {
            public const double THICKNESS = 1;
            public struct MARGIN
            {
                public const double LEFT = 0;
                public const double TOP = 2;
                public const double RIGHT = 0;
                public const double BOTTOM = 2;
                public const double HORIZONTAL = 0;
                public const double VERTICAL = TOP + BOTTOM;
            }
        }
        /// <summary>
        /// Bars and cap outlines are drawn 1 wide, and caps are 3 by 3.
        /// </summary>
        public struct TIMELINE
        {
            public const double THICKNESS = 1;
            public const double CAP_WIDTH = 3;
            public const double CAP_HEIGHT = 3;
        }
    }
}

/*
 * Draws a timeline on a WPF Canvas: a full-width background bar, a filled bar up to the shown
 * frame, a hover navigator bar with a time tooltip, and a round thumb. Frame indices map to
 * horizontal pixel offsets through the tick range (_firstTick, _tickAmount) set by updateContext,
 * and getFrameIndex maps an offset back to a frame. Canvas mouse handlers redraw while dragging
 * and, on release, hand the chosen Spot to FnMoveTo. Mouse enter and leave start a timer-driven
 * animation that changes bar height and thumb radius on the UI dispatcher and redraws the last
 * drawn frame, which _lastIndex records.
 */
using sdk;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Point = System.Windows.Point;

namespace solnevo
{
	public class TimeLine
	{
		#region structs
		/// <summary>
		/// Bar height runs between MIN and MAX as the hover animation progresses; ROUNDING is the
		/// corner radius of every bar rectangle.
		/// </summary>
		public struct BAR
		{
			public struct HEIGHT
			{
				public const double MIN = 4.0;
				public const double MAX = 6.0;
			}

			public struct ROUNDING
			{
				public const double X = 2.0;
				public const double Y = 2.0;
			}
		}

		public struct THUMB
		{
			public struct INNER_RADIUS
			{
				public const double MIN = 2.0;
				public const double MAX = 4.0;
			}

			/// <summary>
			/// The thumb radius is interpolated between MIN and MAX by the same animation fraction
			/// as the bar height.
			/// </summary>
			public struct RADIUS
			{
				public const double MIN = 3.0;
				public const double MAX = 5.0;
			}
		}
		#endregion

		#region members
		private Canvas _canvas = null;
		private PrivacyContext _context = null;
		private MouseButtonState _mouseButtonPrevState = MouseButtonState.Released;
		private Rectangle _backRect = null;
		private Rectangle _timeRect = null;
		private Rectangle _naviRect = null;
		private Rectangle _naviShadow = null;
		private Ellipse _thumb = null;
		/// <summary>
		/// Current animated sizes; they start at the minimum and are rewritten only by
		/// onAnimateTimer.
		/// </summary>
		private double _height = BAR.HEIGHT.MIN;
		private double _minHeight = BAR.HEIGHT.MIN;
		private double _maxHeight = BAR.HEIGHT.MAX;
		private double _radius = THUMB.RADIUS.MIN;
		private double _minRadius = THUMB.RADIUS.MIN;
		private double _maxRadius = THUMB.RADIUS.MAX;

		#region timeline calculation
		/// <summary>
		/// Tick range mapped onto the canvas width; while _tickAmount is zero, getOffsetLength
		/// returns -1.
		/// </summary>
		private uint _firstTick = uint.MaxValue;
		private uint _tickAmount = 0;
		#endregion

		#region timeline mouse event
		private double _mouseOverOffset = 0.0;
		private int _mouseOver = 0;
		/// <summary>
		/// Frame index of the last draw; draw compares against it to skip redundant redraws, and
		/// update repaints it.
		/// </summary>
		private int _lastIndex = -1;
		private Point _mouseBegin;
		private Func<Spot, bool> _fnMoveTo = null;
		#endregion

		#region animate
		private AnimatedSize _animatedSize = null;
		private System.Timers.Timer _animateTimer = null;
		#endregion

		#region normal properties
		public Func<Spot, bool> FnMoveTo
		{
			get { return _fnMoveTo; }
			set { _fnMoveTo = value; }
		}

		public bool MouseOver
		{
			get { return BOOLExtension.toBool(ref _mouseOver); }
			set { BOOLExtension.set(ref _mouseOver, value); }
		}
		#endregion

		/// <summary>
		/// Lets a TimeLine be passed where a Canvas or UIElement is expected; a null TimeLine
		/// converts to null.
		/// </summary>
		public static implicit operator Canvas(TimeLine tl)
		{
			return tl?._canvas;
		}

		public static implicit operator UIElement(TimeLine tl)
		{
			return tl?._canvas;
		}

		#endregion

		#region initials
		public TimeLine(Canvas canvas, PrivacyContext ctx)
		{
			_canvas = canvas;
			_context = ctx;

			// The interval is 1000/120 ms, about 120 animation steps per second;
			// System.Timers.Timer fires on a thread-pool thread, which is why onAnimateTimer
			// marshals drawing to the dispatcher.
			_animateTimer = new System.Timers.Timer(8.333333333333334) { Enabled = false };
			// Produces fractions between 0.0 and 1.0 that onAnimateTimer uses to interpolate
			// sizes.
			_animatedSize = new AnimatedSize(0.0, 1.0, AnimatedSize.DEFAULT.FRAME_COUNT);

			initalize();
		}

		protected void initalize()
		{
			#region register event handler
			if (_canvas != null)
			{
				_canvas.MouseDown += onMouseDown;
				_canvas.MouseUp += onMouseUp;
				_canvas.MouseMove += onMouseMove;
				_canvas.MouseEnter += onMouseEnter;
				_canvas.MouseLeave += onMouseLeave;
				_canvas.SizeChanged += onSizeChanged;
				_canvas.IsEnabledChanged += onIsEnabledChanged;
			}

			if (_animateTimer != null)
			{
				_animateTimer.Elapsed += onAnimateTimer;
			}
			#endregion

			// The tick range must be computed before reset draws, since drawing converts frame
			// indices through it.
			updateContext();
			reset();
		}

		public void reset()
		{
			#region reset last index
			_lastIndex = -1;
			#endregion

			#region stop animation for mouse move
			// Stops any running hover animation and rewinds it before redrawing.
			if (_animateTimer?.Enabled ?? false)
			{
				_animateTimer.Stop();
			}

			_animatedSize.reset(0.0, 1.0, AnimatedSize.DEFAULT.FRAME_COUNT);
			#endregion

			update();
		}
		#endregion

		#region context
		/// <summary>
		/// When the context has a base index above zero, the range runs from the spot at that index
		/// to the last spot; otherwise the context's own FirstTick and TickAmount are taken. If
		/// either bounding spot is invalid, the previous range is kept. The return value is the
		/// context's validity in every case.
		/// </summary>
		public bool updateContext()
		{
			var valid = _context.valid();

			if (valid)
			{
				var bidx = getBaseIndex();
				if (bidx > 0)
				{
					var first = _context.spotByIndex(bidx);
					var last = _context.lastSpot();

					uint amount = 0;
					if (first.valid() && last.valid())
					{
						amount = TICK.diff(first.Tick, last.Tick);
						_firstTick = first.Tick;
						_tickAmount = amount;
						return valid;
					}
				}
				else
				{
					_firstTick = _context.FirstTick;
					_tickAmount = _context.TickAmount;
				}
			}

			return valid;
		}
		#endregion

		#region helper function
		protected double getBarTop()
		{
			// Centers the bar vertically: with a canvas 20 high and a bar 4 high, top is 10 - 2 =
			// 8.
			return ((_canvas?.ActualHeight ?? 0) / 2.0) - _height / 2.0;
		}

		protected double getThumbTop()
		{
			return ((_canvas?.ActualHeight ?? 0) / 2.0) - _radius;
		}

		/// <summary>
		/// Pixel offset is width * tick distance / _tickAmount; for example width 400, tick
		/// distance 500 and _tickAmount 2000 give 100. It stays -1 if the spot is null or the range
		/// is empty.
		/// </summary>
		protected double getOffsetLength(int fidx)
		{
			double lenOffset = -1;
			var spotOffset = _context.spotByIndex(fidx);
			if (spotOffset != null && _tickAmount > 0)
			{
				lenOffset = _canvas.ActualWidth * TICK.diff(_firstTick, spotOffset.Tick) / _tickAmount;
			}

			return lenOffset;
		}

		public int getFrameIndex(double offsetLen)
		{
			int fidx = -1;
			if (_canvas != null && _context != null)
			{
				// Inverse of getOffsetLength: with offset 100, width 400, _firstTick 1000 and
				// _tickAmount 2000 the tick is 1000 + 0.25 * 2000 = 1500, rounded and converted to
				// uint before the context resolves it to a frame.
				uint tmOffset = (_firstTick + offsetLen / _canvas.ActualWidth * _tickAmount).round().toUInt64(false).toUInt32(false);
				fidx = _context.indexFromTick(tmOffset);
			}

			return fidx;
		}

		public int getBaseIndex()
		{
			return _context?.baseIndex() ?? 0;
		}
		#endregion

		#region drawing functions
		public void drawBackground()
		{
			// Each rectangle is created on the first call only; later calls just reposition and
			// resize it.
			if (_backRect == null)
			{
				_backRect = new Rectangle()
				{
					Stroke = Singleton<ResourceMap>.get().FnLookUpResource("TimebarBackgroundBrush") as Brush,
					Fill = Singleton<ResourceMap>.get().FnLookUpResource("TimebarBackgroundBrush") as Brush,
					RadiusX = BAR.ROUNDING.X,
					RadiusY = BAR.ROUNDING.Y,
				};
			}

			if (_backRect != null)
			{
				var left = 0.0;
				var top = getBarTop();
				var width = _canvas?.ActualWidth ?? 0;
				var height = _height;
				_backRect.addTo(_canvas).setLeftTop(left, top).setSize(width, height);
			}
		}

		public void drawTimeBar(double offsetLen)
		{
			if (_timeRect == null)
			{
				_timeRect = new Rectangle()
				{
					Stroke = Singleton<ResourceMap>.get().FnLookUpResource("TimebarBrush") as Brush,
					Fill = Singleton<ResourceMap>.get().FnLookUpResource("TimebarBrush") as Brush,
					RadiusX = BAR.ROUNDING.X,
					RadiusY = BAR.ROUNDING.Y,
				};
			}

			if (_timeRect != null)
			{
				var left = 0;
				var top = getBarTop();

				var width = offsetLen;
				var height = _height;
				// Skips the -1 offset from getOffsetLength and any width beyond the canvas.
				if (width >= 0 && width <= (_canvas?.ActualWidth ?? 0) && height >= 0 && height <= (_canvas?.ActualHeight ?? 0))
				{
					_timeRect.addTo(_canvas).setLeftTop(left, top).setSize(width, height);
				}
			}
		}

		public void drawTimeNaviBar(double offsetLen)
		{
			if (_naviRect == null)
			{
				_naviRect = new Rectangle()
				{
					Stroke = Singleton<ResourceMap>.get().FnLookUpResource("TimebarNavigatorBrush") as Brush,
					Fill = Singleton<ResourceMap>.get().FnLookUpResource("TimebarNavigatorBrush") as Brush,
					RadiusX = BAR.ROUNDING.X,
					RadiusY = BAR.ROUNDING.Y,
				};
			}

			if (_naviShadow == null)
			{
				// The shadow is invisible unless Preference.Debug is set, and it carries the
				// tooltip over the hovered span.
				_naviShadow = new Rectangle()
				{
					Stroke = Singleton<ResourceMap>.get().FnLookUpResource("TimeLineCurrentBrush") as Brush,
					Fill = Singleton<ResourceMap>.get().FnLookUpResource("TimebarBackgroundBrush") as Brush,
					Opacity = Singleton<Preference>.get().Debug ? 0.5 : 0
				};
			}

			if (_timeRect != null && _naviRect != null && _naviShadow != null)
			{
				// Reuses the tooltip already attached to the shadow so repeated hover moves do not
				// create new ones.
				ToolTip tt = _naviShadow.ToolTip as ToolTip;
				if (tt == null)
				{
					tt = new ToolTip()
					.setInitialShowDelay(0)
					.setBetweenShowDelay(0);
				}

				// The navigator spans from the end of the time bar to the hover offset. With time
				// bar width 100 and offset 250 it is drawn at 100, 150 wide, visible; with offset
				// 60 it sits at 60, 40 wide, and opacity 0 hides it.
				var left = _timeRect.Width < offsetLen ? _timeRect.Width : offsetLen;
				var top = getBarTop();
				var width = Math.Abs(_timeRect.Width - offsetLen);
				var height = _height;
				var opacity = _timeRect.Width >= offsetLen ? 0 : 1;

				_naviRect.setOpacity(opacity).setSize(width, height).addTo(_canvas).setLeftTop(left, top);

				int fidx = getFrameIndex(offsetLen);
				var spot = _context.spotByIndex(fidx);
				// The tooltip shows the time as HH:mm:ss followed by the index relative to the
				// base index.
				var idx = fidx - getBaseIndex();
				if (spot.valid())
				{
					var cont = string.Format("{0}({1})", spot.Time.ToString("HH:mm:ss"), idx);
					tt.setContent(cont).attachTo(_naviShadow);
				}

				#region update open state
				// The shadow is 10 pixels wider than the navigator, clamped to the canvas width.
				_naviShadow.setSize((width + 10.0).clamp(0.0, _canvas.ActualWidth), height).setLeftTop(left, top).addTo(_canvas).setToolTipOpen(true);
				#endregion
			}
		}

		public void drawThumb(double offsetLen)
		{
			if (_thumb == null)
			{
				_thumb = new Ellipse()
				{
					Stroke = Singleton<ResourceMap>.get().FnLookUpResource("TimebarBackgroundBrush") as Brush,
					StrokeThickness = 1.0,
					Fill = Singleton<ResourceMap>.get().FnLookUpResource("TimebarBrush") as Brush,
					HorizontalAlignment = HorizontalAlignment.Center,
					VerticalAlignment = VerticalAlignment.Center,
				};
			}

			if (_thumb != null)
			{
				// Centers the thumb horizontally on the offset and vertically on the canvas.
				var left = offsetLen - _radius;
				var top = getThumbTop();

				var width = _radius * 2;
				var height = _radius * 2;
				_thumb.addTo(_canvas).setLeftTop(left, top).setSize(width, height);
			}
		}
		#endregion

		public void draw(Spot spot, bool update = false)
		{
			// An absent context yields index -1.
			int fidx = _context?.frameIndex(spot) ?? -1;
			draw(fidx, update);
		}

		public void draw(int fidx, bool update = false)
		{
			// Without update set, moving within the same frame causes no redraw.
			if (update || fidx != _lastIndex)
			{
				_lastIndex.exchange(fidx, _lastIndex);

				_canvas.clear();
				drawBackground();

				// The navigator and thumb are drawn only while the mouse is over the canvas;
				// drawTimeNaviBar reads the width set by the drawTimeBar call just before it.
				if (_context.valid() && INDEX.valid(fidx, _context.FrameCount))
				{
					var lenOffset = getOffsetLength(fidx);
					drawTimeBar(lenOffset);               // draw time bar

					if (MouseOver)
					{
						drawTimeNaviBar(_mouseOverOffset); // draw navigation indicator
						drawThumb(lenOffset);              // draw thumb
					}
				}
			}
		}

		public void update()
		{
			draw(_lastIndex, true);
		}

		#region mouse event handler
		private void onMouseDown(object s, MouseButtonEventArgs e)
		{
			Profile.printGeneral(3, "mouse down");

			// A press acts only when a valid frame is already shown. Capturing the mouse keeps
			// move and up events arriving after the pointer leaves the canvas.
			if (_context.valid() && INDEX.valid(_lastIndex, _context.FrameCount) && e.LeftButton == MouseButtonState.Pressed)
			{
				_mouseButtonPrevState = MouseButtonState.Pressed;

				_mouseBegin = e.GetPosition(_canvas);
				var offsetLen = _mouseBegin.X;
				var fidx = getFrameIndex(offsetLen);
				draw(fidx);


				_mouseOverOffset = 0;
				Mouse.Capture(_canvas);
			}
		}

		private void onMouseUp(object s, MouseButtonEventArgs e)
		{
			Profile.printGeneral(3, "mouse up");

			// Acts only on a release following a press recorded by onMouseDown, so a release that
			// started elsewhere is ignored.
			if (_context.valid()
				&& e.LeftButton == MouseButtonState.Released && _mouseButtonPrevState == MouseButtonState.Pressed)
			{
				_mouseButtonPrevState = MouseButtonState.Released;
				Mouse.Capture(null);

				var mouseUp = e.GetPosition(_canvas);
				// Clamping keeps a release outside the canvas at the first or last position.
				var offsetLen = mouseUp.X.clamp(0, _canvas.ActualWidth);

				var fidx = getFrameIndex(offsetLen);

				var spot = _context.spotByIndex(fidx);
				// A valid spot is passed to FnMoveTo; a false result is only logged.
				if (spot.Valid && !FnMoveTo.invoke(spot))
				{
					Profile.printGeneral(-1, "move to from time line failed");
				}
			}
		}

		private void onMouseMove(object s, MouseEventArgs e)
		{
			Profile.printGeneral(3, "mouse move");

			if (_context.valid())
			{
				var mouseMove = e.GetPosition(_canvas);
				var offsetLen = mouseMove.X.clamp(0, _canvas.ActualWidth);

				#region navigation indicator offset
				if (_mouseOverOffset.read() != offsetLen)
				{
					_mouseOverOffset.exchange(offsetLen);
				}
				#endregion

				var fidx = getFrameIndex(offsetLen);

				// Dragging redraws the whole timeline at the new frame; plain hovering only
				// updates the navigator.
				if (e.LeftButton == MouseButtonState.Pressed)
				{
					draw(fidx);
				}
				else
				{
					drawTimeNaviBar(offsetLen);
				}
			}
		}

		private void onMouseEnter(object sender, MouseEventArgs e)
		{
			Profile.printGeneral(3, "mouse enter");

			if (_context.valid() && _canvas != null && INDEX.valid(_lastIndex, _context.FrameCount))
			{
				#region mouse over and animate increment for navigator
				// Marks the hover state and starts growing the bar and thumb.
				MouseOver = true;

				animateIncrement();
				#endregion
			}
		}

		private void onMouseLeave(object sender, MouseEventArgs e)
		{
			Profile.printGeneral(3, "mouse leave");

			if (_context.valid() && _canvas != null && INDEX.valid(_lastIndex, _context.FrameCount))
			{
				#region mouse over false and animate decrement for navigator
				MouseOver = false;
				// Setting the offset to the time bar's end gives the navigator zero width and zero
				// opacity on the next draw.
				_mouseOverOffset = _timeRect.Width;

				animateDecrement();
				_naviShadow.setToolTipOpen(false);
				#endregion
			}
		}

		private void onSizeChanged(object s, SizeChangedEventArgs e)
		{
			// Offsets scale with ActualWidth, so only width changes call update.
			if (e.WidthChanged)
			{
				update();
			}
		}

		private void onIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (_context.valid() && _canvas != null)
			{
				_naviShadow.setToolTipOpen(false);
			}
		}
		#endregion

		#region animations
		/// <summary>
		/// animation Increment
		/// </summary>
		private void animateIncrement()
		{
			animate(true);
		}

		/// <summary>
		/// animation Decrement
		/// </summary>
		private void animateDecrement()
		{
			animate(false);
		}

		/// <summary>
		/// animation Increment or Decrement
		/// </summary>
		private void animate(bool incr = true)
		{
			#region timer stop
			// Stopping first means a reversal in mid-animation restarts the frame sequence in the
			// new direction rather than running two sequences.
			_animateTimer.Stop();
			#endregion

			#region animation setting
			_animatedSize.Inc = incr;
			_animatedSize.resetIndex();
			#endregion

			_animateTimer.Start();
		}

		/// <summary>
		/// animation timer interval proc
		/// 
		/// increment from min to max
		/// </summary>
		private void onAnimateTimer(object s, System.Timers.ElapsedEventArgs e)
		{
			// Each tick advances one frame; when frames run out the timer stops. Dispatcher.Invoke
			// runs the drawing synchronously on the UI thread that owns the canvas.
			if (_animatedSize.moveNext())
			{
				double amount = _animatedSize.current();
				_canvas?.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send,
				   new Action(() =>
				   {
					   Profile.printGeneral(1, "onAnimateTimer {0}({1})", _animatedSize.Inc ? "Increase" : "Decrease", amount);

					   // With amount 0.5 the height becomes 4 + 0.5 * 2 = 5 and the radius 3 + 0.5
					   // * 2 = 4.
					   _height = _minHeight + amount * Math.Abs(_maxHeight - _minHeight);
					   _radius = _minRadius + amount * Math.Abs(_maxRadius - _minRadius);
					   draw(_lastIndex, true);
				   }));
			}
			else
			{
				_animateTimer.Stop();
			}
		}
		#endregion
	}
}

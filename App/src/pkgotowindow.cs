/*
 * Lets the user pick a date and time and then resolves it to a Spot. Confirming asks the Clip to
 * load the spot list for that time. The Clip calls back through ISpotListLoaderListener, which is
 * registered on load and cleared on close. A single spot is taken directly, while several open
 * SpotSelectionWindow modally; the choice ends up in Selected. TimeDisplay writes a nullable
 * DateTime into a date block and a time block, and AnimatedSize precomputes sine-eased offset
 * tables for growing and shrinking, which a caller steps through frame by frame.
 */
using FontAwesome.WPF;
using System.Windows.Shell;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using sdk;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using Xceed.Wpf.Toolkit.Primitives;
using WinInterop = System.Windows.Interop;

namespace solnevo {
	/// <summary>
	/// pkgotowindow.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class GoToWindow : Window, ISpotListLoaderListener {
		private Window _parent = null;
		private Clip _clip = null;
		private Boolean _result = false;
		private Boolean _mouseDown = false;
		private Spot _selected = null;
		private SpotSelectionWindow _child = null;
		private MouseButtonEventHandler _onClickHandler = null;

		public GoToWindow(Window parent, Clip clip, Time time)
		{
			InitializeComponent();

			_parent = parent;
			_clip = clip;
			_result = false;
			_mouseDown = false;
			_onClickHandler = null;

			Loaded += onLoaded;
			KeyDown += onKeyDown;

			YesBtn.Click += onYesButtonClicked;
			NoBtn.Click += onNoButtonClicked;
			CloseButton.Click += onNoButtonClicked;
			// ?? binds tighter than ?:, so the parent becomes Owner only when it exists and is
			// visible; otherwise the dialog is unowned and centred on the screen.
			Owner = _parent?.IsVisible ?? false ? _parent : null;
			WindowStartupLocation = Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
			GoToDateTimePicker.Value = (DateTime)time;
		}

		public MouseButtonEventHandler OnClickHandler
		{
			set
			{
				_onClickHandler = value;
			}
		}

		public Boolean Result
		{
			get
			{
				return _result;
			}
			set
			{
				_result = value;
			}
		}

		public sdk.Spot Selected
		{
			get { return _selected; }
		}

		public void closeByOthers()
		{
			// Send priority with a synchronous Invoke lets other threads close the window and wait
			// until it has happened on the UI thread.
			Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new Action(makeClose));
		}

		public void hideByOthers()
		{
			Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new Action(makeHide));
		}

		public void forceActivation()
		{
			// Turning Topmost on and straight off brings the window to the front without leaving
			// it above other windows, then the whole owner chain is activated.
			this.ShowInTaskbar = false;
			this.Topmost = true;
			this.Topmost = false;
			recurseActivateOwner(this);
		}

		protected bool loadSpots()
		{
			Boolean result = false;
			DateTime? value = GoToDateTimePicker.Value;
			// A picker with no value gives a null Time here.
			Time time = value.HasValue ? (Time)value.Value : null;

			if (time.valid())
			{
				// A missing clip counts as a failed load, so confirm closes the dialog at once
				// instead of waiting for a callback.
				result = _clip?.loadSpotList(time) ?? false;
			}
			return result;
		}

		protected void close()
		{
			// On a modal window, setting DialogResult closes it and makes ShowDialog return
			// _result; a modeless window has to be closed explicitly.
			if (this.isModalWindow())
			{
				DialogResult = _result;
			}
			else
			{
				Close();
			}
		}

		protected void confirm()
		{
			// _result is set before loading, so a successful load leaves the window open with a
			// true result until onSpotListLoaded arrives.
			_result = true;
			if (loadSpots() == false)
			{
				close();
			}
		}

		protected void deny()
		{
			_result = false;
			close();
		}

		private void onLoaded(object sender, RoutedEventArgs e)
		{
			Title = StringTable.get()[321];
			ResizeMode = ResizeMode.NoResize;
			Keyboard.Focus(YesBtn);
			// Registering here and clearing in OnClosed keeps the clip from calling back into a
			// window that has closed.
			_clip?.setSpotListLoaderListener(this);
		}

		protected override void OnClosed(EventArgs e)
		{
			_clip?.setSpotListLoaderListener(null);
			base.OnClosed(e);
		}

		private void onKeyDown(object sender, KeyEventArgs e)
		{
			// Only a Return aimed at the window itself confirms, not one that originates in a
			// child control such as the picker.
			if (e.OriginalSource == this)
			{
				if (e.Key == Key.Return)
				{
					confirm();
				}
			}
		}

		private void onMessageContentTextBlockPreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (_onClickHandler != null)
			{
				// A press is recorded only when a click handler is set, and the matching release
				// fires it, so a release without a prior press does nothing.
				if (_mouseDown == false)
				{
					_mouseDown = true;
				}
			}
		}

		private void onMessageContentTextBlockPreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			if (_onClickHandler != null)
			{
				if (_mouseDown)
				{
					_mouseDown = false;

					_onClickHandler(sender, e);
				}
			}
		}

		private void onConfirmButtonClicked(object sender, RoutedEventArgs e)
		{
			confirm();
		}

		private void onYesButtonClicked(object sender, RoutedEventArgs e)
		{
			confirm();
		}

		private void onNoButtonClicked(object sender, RoutedEventArgs e)
		{
			deny();
		}

		protected void makeClose()
		{
			close();
		}

		protected void makeHide()
		{
			Hide();
		}

		/// <summary>
		/// Recursing before activating means the outermost owner is activated first and this window
		/// last, so the chain ends with this window active.
		/// </summary>
		protected static void recurseActivateOwner(Window w)
		{
			if (w != null)
			{
				recurseActivateOwner(w.Owner);
				if (w.IsActive == false)
				{
					w.Activate();
				}
			}
		}

		public void onSpotListLoaded(List<Spot> spots)
		{
			// The loader may report from any thread, so selection is run synchronously on the UI
			// thread.
			Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new Action<List<Spot>>(selectSpot), spots);
		}

		/// <summary>
		/// An empty list leaves spot null and still closes, with Selected null and the result from
		/// confirm unchanged. One spot is taken as is, and several go to a modal chooser.
		/// </summary>
		protected void selectSpot(List<Spot> spots)
		{
			Spot spot = null;
			Boolean cancel = false;

			if (spots.count() > 0)
			{
				if (spots.count() == 1)
				{
					spot = spots.first();
				}
				else
				{
					_child = new SpotSelectionWindow(this, spots);

					if (_child != null)
					{
						if (_child.ShowDialog().value())
						{
							spot = _child.SelectedSpot;
						}
						else
						{
							// On cancel the result turns false but the window stays open, so the
							// user can try another time.
							cancel = true;
						}
					}
				}
			}
			if (cancel)
			{
				_result = false;
			}
			else
			{
				_selected = spot;
				close();
			}
		}
	}

	/// <summary>
	/// pkspotselectionwindow.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class SpotSelectionWindow : Window
	{
		private Window _parent = null;
		private Boolean _result = false;
		private Boolean _mouseDown = false;
		private List<Spot> _spots = null;
		private Spot _selected = null;
		private MouseButtonEventHandler _onClickHandler = null;

		public SpotSelectionWindow(Window parent, List<Spot> spots)
		{
			InitializeComponent();

			_parent = parent;
			_result = false;
			_mouseDown = false;
			_onClickHandler = null;
			_spots = spots;
			initListViewer();

			Loaded += onLoaded;
			KeyDown += onKeyDown;

			YesBtn.Click += onYesButtonClicked;
			NoBtn.Click += onNoButtonClicked;
			CloseButton.Click += onNoButtonClicked;
			Owner = _parent?.IsVisible ?? false ? _parent : null;
			WindowStartupLocation = Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
		}

		public MouseButtonEventHandler OnClickHandler
		{
			set
			{
				_onClickHandler = value;
			}
		}

		public Boolean Result
		{
			get
			{
				return _result;
			}
			set
			{
				_result = value;
			}
		}

		public void closeByOthers()
		{
			Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new Action(makeClose));
		}

		public void hideByOthers()
		{
			Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new Action(makeHide));
		}

		public void forceActivation()
		{
			this.ShowInTaskbar = false;
			this.Topmost = true;
			this.Topmost = false;
			recurseActivateOwner(this);
		}

		protected void confirm()
		{
			_result = true;
			// Items were added in the same order as _spots, so the list view's selected index maps
			// directly onto the list.
			_selected = _spots.at(SpotListView.SelectedIndex, null);
			if (this.isModalWindow())
			{
				DialogResult = true;
			}
			Close();
		}

		protected void deny()
		{
			_result = false;
			Close();
		}

		protected void initListViewer()
		{
			String head = StringTable.get()[318];
			StringBuilder sb = new StringBuilder();

			SpotListView.BeginInit();
			SpotListView.SelectionMode = SelectionMode.Single;
			Profile.printGeneral(-1, "{0}", SpotListView.MaxHeight.ToString());
			// The padding width comes from the last spot's id. For example, a last id of 120 gives
			// width 3, so id 7 shows as "  7". Columns align only when the last id has the most
			// digits.
			Int32 indexLength = _spots.last().SegmentId.ToString().Length;
			foreach (Spot spot in _spots)
			{
				// Each row reads head(id) time.
				sb.AppendFormat("{0}({1}) {2}", head, spot.SegmentId.ToString().PadLeft(indexLength, ' '), spot.Time.ToString());
				SpotListView.Items.Add(sb.ToString());
				sb.Clear();
			}
			SpotListView.HorizontalContentAlignment = HorizontalAlignment.Center;
			// Preselecting the first row lets Return or Yes confirm without a click.
			SpotListView.SelectedIndex = 0;
			SpotListView.EndInit();
		}

		private void onLoaded(object sender, RoutedEventArgs e)
		{
			Title = StringTable.get()[319];
			ResizeMode = ResizeMode.NoResize;
			TextBlock endItem = SpotListView.Items[SpotListView.Items.Count - 1] as TextBlock;

			if (endItem != null)
			{
				// When the last item is a TextBlock, all three width bounds are set to its
				// measured text plus 32, which pins the list width.
				double length = endItem.measureString(endItem.Text).Width + 32;
				SpotListView.MaxWidth = length;
				SpotListView.Width = length;
				SpotListView.MinWidth = length;
			}
			SpotListView.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
			Keyboard.Focus(YesBtn);
		}

		private void onKeyDown(object sender, KeyEventArgs e)
		{
			if (e.OriginalSource == this)
			{
				if (e.Key == Key.Return)
				{
					confirm();
				}
			}
		}

		private void onMessageContentTextBlockPreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (_onClickHandler != null)
			{
				if (_mouseDown == false)
				{
					_mouseDown = true;
				}
			}
		}

		private void onMessageContentTextBlockPreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			if (_onClickHandler != null)
			{
				if (_mouseDown)
				{
					_mouseDown = false;

					_onClickHandler(sender, e);
				}
			}
		}

		private void onConfirmButtonClicked(object sender, RoutedEventArgs e)
		{
			confirm();
		}

		private void onYesButtonClicked(object sender, RoutedEventArgs e)
		{
			confirm();
		}

		private void onNoButtonClicked(object sender, RoutedEventArgs e)
		{
			deny();
		}

		protected void makeClose()
		{
			Close();
		}

		protected void makeHide()
		{
			Hide();
		}

		protected static void recurseActivateOwner(Window w)
		{
			if (w != null)
			{
				recurseActivateOwner(w.Owner);
				if (w.IsActive == false)
				{
					w.Activate();
				}
			}
		}

		public Spot SelectedSpot
		{
			get { return _selected; }
		}
	}

	/// <summary>
	/// Writes a date and a time into two separate TextBlocks.
	/// </summary>
	public class TimeDisplay
	{
		private TextBlock _datePart = null;
		private TextBlock _timePart = null;

		public TimeDisplay(TextBlock datePart, TextBlock timePart)
		{
			_datePart = datePart;
			_timePart = timePart;
		}

		public void update(DateTime? dt = null)
		{
			// In these custom formats "/" and ":" are replaced by the current culture's
			// separators. A null value shows zero placeholders, which clear relies on.
			_datePart.Text = dt?.ToString("yyyy/MM/dd") ?? "0000/00/00";
			_timePart.Text = dt?.ToString("HH:mm:ss") ?? "00:00:00";
		}

		public void clear()
		{
			update();
		}
	}

	public class AnimatedSize
	{
		public struct DEFAULT
		{
			public const int FRAME_COUNT = 15;
		}
		private int _inc = 0;
		private double _min = 0.0;
		private double _max = 1.0;
		/// <summary>
		/// -1 means before the first frame, so moveNext must be called before current.
		/// </summary>
		private int _idx = -1;
		private int _count = 0;
		private List<double> _increment = null;
		private List<double> _decrement = null;

		/// <summary>
		/// Returns count offsets from 0 to delta, scaled by a sine over a quarter turn. The rising
		/// table covers 0 to π/2 and the falling one π/2 to π. For min 0, max 10 and count 3 this
		/// gives [0, 7.07, 10] and [10, 7.07, 0]. Count must be at least 2, because count 1 makes
		/// idx/(count-1) equal 0/0, which is NaN.
		/// </summary>
		public static List<double> generate(double min, double max, Boolean incre = true, int count = DEFAULT.FRAME_COUNT)
		{
			double delta = Math.Abs(min - max);
			return new List<double>().addRange(count, (idx) =>
			{
				double radian = (incre ? 0 : Math.PI / 2) + (((double)idx / (double)(count - 1)) * (Math.PI / 2));
				// Math.Sin(π) returns a tiny nonzero value, so the falling table is forced to end
				// at exactly 0.
				double coef = radian == Math.PI ? 0 : Math.Sin(radian);
				return delta * coef;
			});
		}
		
		public AnimatedSize(double min = 0.0, double max = 1.0, int count = DEFAULT.FRAME_COUNT)
		{
			reset(min, max, count);
		}

		public void reset(double min = 0.0, double max = 1.0, int count = DEFAULT.FRAME_COUNT)
		{
			_min = min;
			_max = max;
			_idx = -1;
			_increment = generate(min, max, true, count);
			_decrement = generate(min, max, false, count);
			_count = count;
		}

		public double current()
		{
			// Inc picks which table is read.
			return (Inc ? Increment : Decrement)[_idx];
		}

		public Boolean moveNext()
		{
			// Pre-increments and then reports whether the new index still falls within the count
			// frames.
			return INDEX.valid(++_idx, _count);
		}

		public Boolean Inc
		{
			get { return BOOLExtension.toBool(ref _inc); }
			set { BOOLExtension.set(ref _inc, value); }
		}

		public int resetIndex()
		{
			// Atomically rewinds to before the first frame and returns the index that was
			// replaced.
			return Interlocked.Exchange(ref _idx, -1);
		}

		public List<double> Increment
		{
			get { return _increment; }
		}

		public List<double> Decrement
		{
			get { return _decrement; }
		}
	}
}

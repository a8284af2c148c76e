using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using sdk;

namespace solnevo
{
	/// <summary>
	/// The main window: creates the clip, its player, panes and views, and opens the other windows.
	/// </summary>
	public partial class MainWindow : Window, IClipPlayerCommandListener
	{
		/// <summary>
		/// Set by LicenseChecker and ClipExpirationChecker while their alert shows: closing the window
		/// then goes to the alert (which asks, and closes the window or the clip as its checker says).
		/// </summary>
		public bool ForwardClose { get; set; }

		private readonly Clip _clip = new Clip { UseActualCameraTitle = true };
		private ScreenPane _screen;
		private ClipPlayer _player;
		private TimeLine _timeLine;
		private ObjectView _objectView;
		private LicenseChecker _licence;
		private ClipExpirationChecker _expiry;
		private IdleVideoDetector _detector;
		private ClipCopyWindow _copyWindow;
		private WaitBox _wait;
		private Worker _work;		// the long operation running (open, index, restore, close)
		private int _playMode = PlayMode.ANALYZE;

		public MainWindow()
		{
			InitializeComponent();
			Title = VersionInfo.get().Title;
			Idle.SamplerPath = Preference.get().VideoAnalytics.IdleSamplerPath;
			Loaded += onLoaded;
		}

		private PrivacyContext Context => _clip.PrivacyContext;
		private bool Ready => _clip.IsOpened && _work == null;
		private static string text(int id) => StringTable.get()[id];

		private void onLoaded(object s, RoutedEventArgs e)
		{
			_screen = new ScreenPane(ScreenImage, () => Dispatcher.BeginInvoke(new Action(() => AlertBox.showDialog(this, text(STR.LOW_VIDEO_MEMORY)))))
			{
				FnPrivacyZoneLookUp = ch => _clip.privacyZones(ch),
				FnOSDWatermarkLookUp = () => _clip.OSDWaterMark,
				FnServiceOSDWatermarkLookUp = () => _clip.ServiceOSDWaterMark,
				FnDetectedMasksLookUp = () => _detector?.DetectedObjectsROIs ?? new List<RectF>(),
				FnAddMasks = Context.addMasks,
				FnRemoveMasks = Context.removeMasks,
				FnUpdateTimeLine = obj => _objectView.updateTimeLine(obj),
				FnSubscribeRenderingEvent = on => Dispatcher.Invoke(() => subscribeRendering(on)),
			};
			_screen.Actuator.FnOnFrameDrawnProgress = onFrameDrawn;
			subscribeRendering(true);

			_player = new ClipPlayer(_clip, _screen, this) { FnSelectSpot = selectSpot };

			_timeLine = new TimeLine(TimeLineCanvas, Context) { FnMoveTo = spot => _player.move(spot, true) };
			_objectView = new ObjectView(this, ObjectScroll, Context, () => ObjectScroll.ActualHeight)
			{
				FnMoveTo = spot => _player.move(spot, true),
				FnUpdateScreen = () => _screen.renderCameraPanes(true),
				FnEditObject = editObject,
				FnGetPlayMode = () => _playMode,
				FnSetPlayMode = (mode, _) => setPlayMode(mode),
			};

			setDetection(Preference.get().VideoAnalytics.UseDetection);

			if (VersionInfo.get().UseWibuKey)
				_licence = new LicenseChecker(this, pauseForLicence, () => _copyWindow?.resume() ?? true,
					on => OpenMenu.IsEnabled = on, closeForLicence, true);
		}

		#region screen
		private void onRendering(object s, EventArgs e) => _screen?.invalidate();

		private void subscribeRendering(bool on)
		{
			CompositionTarget.Rendering -= onRendering;
			if (on) CompositionTarget.Rendering += onRendering;
		}

		// on the actuator's thread
		private void onFrameDrawn(CameraStreamSpot css)
		{
			var detector = _detector;
			var dr = detector != null ? _screen.paneByHostCamera(css.Camera)?.DecodedResult : null;
			if (dr != null) detector.detect(dr, css.Spot);
			Dispatcher.BeginInvoke(new Action(() =>
			{
				_timeLine.draw(css.Spot);
				_objectView.updateV2(css);
			}));
		}

		private void refreshViews()
		{
			_timeLine.updateContext();
			_timeLine.reset();
			_objectView.updateView();
		}
		#endregion

		#region open and close
		private string askPassword() => Dispatcher.Invoke(() =>
		{
			var box = new PasswordToggleBox
			{
				Width = 240, Margin = new Thickness(12),
				DataContext = new PasswordToggleBoxViewModel { AlwaysShowToggleButton = VersionInfo.get().PasswordToggleAlwaysVisible, IsToggleEnabled = VersionInfo.get().UsePasswordVisibility },
			};
			var ok = new Button { Content = text(STR.OK), IsDefault = true, Margin = new Thickness(12, 0, 12, 12) };
			var prompt = new Window
			{
				Owner = this, Title = text(STR.INPUT_PASSWORD), SizeToContent = SizeToContent.WidthAndHeight,
				ResizeMode = ResizeMode.NoResize, WindowStartupLocation = WindowStartupLocation.CenterOwner,
				Content = new StackPanel { Children = { box, ok } },
			};
			ok.Click += (s, e) => prompt.DialogResult = true;
			prompt.Loaded += (s, e) => box.Focus();
			return prompt.ShowDialog() == true ? box.Password : "";
		});

		private ClipReader newReader(string path, int mode)
		{
			var reader = new ClipReader(_clip, path, askPassword, null, ph => _wait?.setContent(((ClipReader.PHASE)ph).toString()), true).mode(mode);
			reader.FnCheckTimeExpiration = info => Dispatcher.Invoke(() => (_expiry = new ClipExpirationChecker(this, info, closeExpiredClip)).startCheck(info));
			reader.FnStopCheckingTimeExpiration = () => Dispatcher.Invoke(() => _expiry?.reset());
			return reader;
		}

		/// <summary>
		/// Runs one long step under the wait box; next runs on this thread when it is done.
		/// </summary>
		private void step(Worker worker, Action next)
		{
			_work = worker.onDone(() => Dispatcher.BeginInvoke(new Action(() => { _work = null; next(); })));
			worker.start();
		}

		// shown as a dialog once the first step has started
		private void beginWait(int strId) => _wait = new WaitBox(this, text(strId), () => _work?.cancel(false));

		private void endWait(string error = null)
		{
			if (_wait?.IsClosed == false) _wait.close();
			_wait = null;
			if (!string.IsNullOrEmpty(error)) AlertBox.showDialog(this, error);
		}

		private void onOpen(object s, RoutedEventArgs e)
		{
			var dialog = new OpenFileDialog { Title = text(STR.OPEN_CLIPFILE) };
			if (_work != null || dialog.ShowDialog(this) != true) return;
			clearViews();
			beginWait(STR.OPENING_CLIP);
			var reader = newReader(dialog.FileName, ClipReader.MODE.OPEN);
			step(reader, () =>
			{
				if (!ClipReader.ERROR.IS_NOT_ERROR(reader.Error)) { showClosed(reader.Error.toString()); return; }
				_screen.Actuator.setDummyBufferChannelStreamSet(_clip.Cameras);
				var loader = new ClipFrameLoader(_clip, null, ph => _wait?.setContent(((ClipFrameLoader.PHASE)ph).toString()), true)
				{
					FnCollectFrame = _screen.Actuator.collectDummyFrame,
					FnMakeRequiredSetOfDummyFrames = _screen.Actuator.makeRequiredSetOfDummyFrames,
				};
				step(loader, () =>
				{
					if (!loader.Result) { showClosed(loader.Error.toString()); return; }
					if (!_clip.HasMetaData) { onClipLoaded(); return; }
					var masks = new MetaDataReader(_clip, null, ph => _wait?.setContent(((MetaDataReader.PHASE)ph).toString()), true);
					step(masks, () =>
					{
						if (masks.Failed || masks.ExceptionThrown) showClosed(masks.Error.toString());
						else onClipLoaded();
					});
				});
			});
			_wait.showDialog();
		}

		private void onClipLoaded()
		{
			endWait();
			_screen.setHostCameraDesc(_clip.CameraTitles);
			CamerasMenu.Items.Clear();
			addCamerasItem(text(STR.ALL_CHANNELS), new ChannelSet(_clip.Cameras));
			foreach (int ch in _clip.Cameras.OrderBy(c => c))
				addCamerasItem(_clip.CameraTitles.TryGetValue(ch, out string title) ? title : ch.ToString(), new ChannelSet(ch));
			_player.setCameras(new ChannelSet(_clip.Cameras), true);
			refreshViews();
		}

		private void addCamerasItem(string header, ChannelSet cameras)
		{
			var item = new MenuItem { Header = header };
			item.Click += (s, e) => _player.setCameras(new ChannelSet(cameras), true);
			CamerasMenu.Items.Add(item);
		}

		private void clearViews()
		{
			_player.pause(null, locked: true);
			CamerasMenu.Items.Clear();
			_screen.setChannelPaneMap(null);
			_screen.clear(true);
		}

		private void closeClip()
		{
			if (!Ready) return;
			clearViews();
			beginWait(STR.CLOSING_CLIP);
			var reader = newReader(null, ClipReader.MODE.CLOSE);
			step(reader, () => showClosed(ClipReader.ERROR.IS_NOT_ERROR(reader.Error) ? null : reader.Error.toString()));
			_wait.showDialog();
		}

		// the reader, loader and mask reader close the clip when they fail
		private void showClosed(string error)
		{
			_objectView.clear();
			refreshViews();
			endWait(error);
		}

		private void closeExpiredClip()
		{
			if (_clip.IsOpened) closeClip();
		}

		private void onCloseClip(object s, RoutedEventArgs e) => closeClip();

		private void onExit(object s, RoutedEventArgs e) => Close();
		#endregion

		#region licence
		// on a device event the checker pauses what runs, then polls
		private bool pauseForLicence(Func<bool> startPolling) => Dispatcher.Invoke(() =>
		{
			_player?.pause(null, locked: true);
			_copyWindow?.pause();
			return startPolling();
		});

		private void closeForLicence()
		{
			_copyWindow?.close(true);
			ForwardClose = false;
			Dispatcher.BeginInvoke(new Action(Close));
		}
		#endregion

		#region playback
		private void onPlayPause(object s, RoutedEventArgs e)
		{
			if (_player.Paused) _player.play(null, true);
			else _player.pause(null, locked: true);
		}

		private void onFirst(object s, RoutedEventArgs e) => _player.first(true);
		private void onPrev(object s, RoutedEventArgs e) => _player.prev(true);
		private void onNext(object s, RoutedEventArgs e) => _player.next(true);
		private void onLast(object s, RoutedEventArgs e) => _player.last(true);
		private void onGoTo(object s, RoutedEventArgs e) => _player.goTo(true);

		private Spot selectSpot(Time time) => Dispatcher.Invoke(() =>
		{
			var window = new GoToWindow(this, _clip, time);
			window.ShowDialog();
			return window.Result ? window.Selected : null;
		});

		private void onLayout(object s, RoutedEventArgs e) => _screen.setLayout(Convert.ToInt32(((MenuItem)s).Tag));

		void IClipPlayerCommandListener.onClipPlayerPlayBegin() { }
		void IClipPlayerCommandListener.onClipPlayerPlayEnd() { }
		void IClipPlayerCommandListener.onClipPlayerFirstBegin() { }
		void IClipPlayerCommandListener.onClipPlayerFirstEnd() { }
		void IClipPlayerCommandListener.onClipPlayerLastBegin() { }
		void IClipPlayerCommandListener.onClipPlayerLastEnd() { }
		void IClipPlayerCommandListener.onClipPlayerNextBegin() { }
		void IClipPlayerCommandListener.onClipPlayerNextEnd() { }
		void IClipPlayerCommandListener.onClipPlayerPrevBegin() { }
		void IClipPlayerCommandListener.onClipPlayerPrevEnd() { }
		void IClipPlayerCommandListener.onClipPlayerMoveBegin() { }
		void IClipPlayerCommandListener.onClipPlayerMoveEnd() { }
		void IClipPlayerCommandListener.onClipPlayerSetCameras() => Dispatcher.BeginInvoke(new Action(refreshViews));
		void IClipPlayerCommandListener.onClipPlayerError(int error) =>
			Dispatcher.BeginInvoke(new Action(() => AlertBox.showDialog(this, text(STR.PLAY_ERROR_OCCURRED))));
		#endregion

		#region objects and masks
		private void onObjectMenuOpened(object s, RoutedEventArgs e)
		{
			ReversedMenu.IsChecked = Ready && Context.Reversed;
		}

		private void onAddObject(object s, RoutedEventArgs e)
		{
			if (!Ready) return;
			var window = new ObjectWindow(this, Context);
			window.PrivacyObjectUpdated += (o, a) => _objectView.updateView(ObjectView.UPDATE.APPEND, a.New);
			window.ShowDialog();
		}

		private void editObject()
		{
			if (!Ready || _objectView.SelectedObject == null) return;
			var window = new ObjectWindow(this, Context, _objectView.SelectedObject);
			window.PrivacyObjectUpdated += (o, a) => _objectView.updateView(ObjectView.UPDATE.UPDATE_EXISTING, a.New, a.Old);
			window.ShowDialog();
		}

		private void onEditObject(object s, RoutedEventArgs e) => editObject();

		private void onSelectObject(object s, RoutedEventArgs e)
		{
			if (!Ready) return;
			new ObjectSelectWindow(this, Context)
			{
				FnGetSelectedObject = () => _objectView.SelectedObject,
				FnSetSelectedObject = obj => _objectView.selectObject(obj, false),
			}.ShowDialog();
		}

		private void onDeleteObject(object s, RoutedEventArgs e)
		{
			var selected = _objectView.SelectedObject;
			if (!Ready || selected == null) return;
			var ask = new MessageWindow(this, STR.CONFIRM_OBJECT_DELETE_DESC, STR.CONFIRM_DELETE, -1, MessageWindow.DIALOG_USAGE.INQUIRY);
			ask.ShowDialog();
			if (ask.Result && _objectView.updateView(ObjectView.UPDATE.REMOVE, selected))
				_screen.renderCameraPanes(true);
		}

		private void onReversed(object s, RoutedEventArgs e)
		{
			if (Ready) Context.setReversed(ReversedMenu.IsChecked, true);
			_screen.renderCameraPanes(true);
		}

		private void onTrackingPlay(object s, RoutedEventArgs e) => setPlayMode(TrackingMenu.IsChecked ? PlayMode.PLAY : PlayMode.ANALYZE);

		private bool setPlayMode(int mode)
		{
			_playMode = mode;
			TrackingMenu.IsChecked = mode == PlayMode.PLAY;
			foreach (var obj in _objectView.TrackingObjects.ToList())
				Context.setTrackingObject(obj.Channel, obj, mode == PlayMode.PLAY);
			return true;
		}

		private void onDetection(object s, RoutedEventArgs e) => setDetection(DetectionMenu.IsChecked);

		private void setDetection(bool on)
		{
			var pref = Preference.get();
			pref.VideoAnalytics.UseDetection = on;
			pref.Screen.UseDetectionOnPlaying = DetectionMenu.IsChecked = pref.VideoAnalytics.UseDetection;
			if (pref.VideoAnalytics.UseDetection)
				_detector ??= new IdleVideoDetector();
			else
				stopDetector();
		}

		private void stopDetector()
		{
			var detector = _detector;
			_detector = null;
			detector?.Dispose();
		}

		private void openMaskRange(int mode)
		{
			if (!Ready) return;
			new MaskRangeWindow(this, Context, mode)
			{
				FnGetSelectedObject = () => _objectView.SelectedObject,
				FnInterpolateMasks = (obj, range) => Context.interpolateMasks(obj, range) && masksChanged(obj),
				FnRemoveMasks = (obj, range) => Context.removeMasks(obj, range) && masksChanged(obj),
			}.ShowDialog();
		}

		private bool masksChanged(PrivacyObject obj)
		{
			_objectView.updateTimeLine(obj);
			_screen.renderCameraPanes(true);
			return true;
		}

		private void onInterpolateMasks(object s, RoutedEventArgs e) => openMaskRange(MaskRangeWindow.MODE.INTERPOLATE);
		private void onRemoveMasks(object s, RoutedEventArgs e) => openMaskRange(MaskRangeWindow.MODE.REMOVE);

		private void onMosaic(object s, RoutedEventArgs e)
		{
			_screen.DisplayMosaic = ((MenuItem)s).IsChecked;
			_screen.renderCameraPanes(true);
		}
		#endregion

		#region export and help
		private void openCopyWindow(bool saveAsVideo)
		{
			if (!Ready) return;
			_player.pause(null, locked: true);
			_copyWindow = new ClipCopyWindow(this, _clip, Context, _screen, saveAsVideo) { WebLogger = WebLogger.get(VersionInfo.get().WebLoggerType) };
			_copyWindow.ShowDialog();
			_copyWindow = null;
		}

		private void onCopyClip(object s, RoutedEventArgs e) => openCopyWindow(false);
		private void onSaveAsVideo(object s, RoutedEventArgs e) => openCopyWindow(true);
		private void onLicenses(object s, RoutedEventArgs e) => new LicenseViewWindow(this).ShowDialog();
		private void onEULA(object s, RoutedEventArgs e) => new EULAViewWindow(this).ShowDialog();
		#endregion

		#region window close
		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			if (ForwardClose)
			{
				// the alert asks and then closes the window (licence) or the clip (expiry)
				e.Cancel = true;
				foreach (var alert in OwnedWindows.OfType<AlertBox>().ToList())
					alert.Close();
				return;
			}
			_copyWindow?.close(true);
			_licence?.reset();
			_expiry?.reset();
			_work?.cancel(false);
			_player?.pause(null, locked: true);
		}

		protected override void OnClosed(EventArgs e)
		{
			subscribeRendering(false);
			stopDetector();
			if (_clip.IsOpened) _clip.close();
			_player?.Dispose();
			_screen?.Dispose();
			base.OnClosed(e);
		}
		#endregion
	}
}

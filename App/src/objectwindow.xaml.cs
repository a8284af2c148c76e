using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using sdk;

using Color = sdk.Color;
using Colors = sdk.Colors;
using Timer = System.Timers.Timer;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;
using ElapsedEventHandler = System.Timers.ElapsedEventHandler;

namespace solnevo
{
	/// <summary> 프라이버시 오브젝트 입력 윈도우 </summary>
	public partial class ObjectWindow : System.Windows.Window
	{
        #region Static
        public const int MAX_OBJECT_NAME_LENGTH = 16;
        #endregion // Static

        #region Fields
        private PrivacyContext _context = null;
        private PrivacyObject _object = null;
        private PrivacyObject _prevObject = null;

		private int _mode = -1;

		private AnimatedSize _animatedSize = null;
		private Timer _animateTimer = null;
		private MouseButtonState _prevLeft = MouseButtonState.Released;

		private bool _result = false;
		private bool _imeComposition = false;
        #endregion // Fields

        #region Events
        /// <summary> 프라이버시 오브젝트 갱신 이벤트 </summary>
        public event PrivacyObjectUpdateEventHandler PrivacyObjectUpdated = null;
		#endregion // Events

		#region Constructors & Initializer
		/// <summary>
		/// 생성자
		/// </summary>
		/// <param name="parent">어버이</param>
		/// <param name="context">프라이버시 컨텍스트 인스턴스</param>
		/// <param name="selected">선택된 프라이버시 오브젝트 인스턴스</param>
		public ObjectWindow(Window parent, PrivacyContext context, PrivacyObject selected = null)
		{
			InitializeComponent();

			this.initialize(parent, context, selected);

        }

		/// <summary>
		/// 로드 완료 이벤트 핸들러
		/// </summary>
		/// <param name="sender">핸들러 호출자</param>
		/// <param name="e">이벤트 인자</param>
		private void onLoaded(object sender, RoutedEventArgs e)
		{
            // 윈도우
            OBJECT_OPERATION operation = (OBJECT_OPERATION)this._mode;
            if (operation.Valid)
            {
                // Code 12 titles an insert; code 14 titles an update, with the object's name
                // appended after " - ".
                int code = (operation == OBJECT_OPERATION.INSERT) ? 12 : 14;
                string title = Singleton<StringTable>.get()[code];
                if (code == 14) title = string.Format("{0} - {1}", title, this._object?.Name ?? "");

                this.Title = title;
            }


			// 명칭 텍스트 박스
			if (this.NameTextBox != null)
            {
                this.NameTextBox.Text = this._object?.Name ?? "";
                this.NameTextBox.PreviewTextInput += this.onNameTextBoxPreviewTextInput;
                this.NameTextBox.GotFocus += this.onNameTextBoxGotFocus;
                this.NameTextBox.LostFocus += this.onNameTextBoxLostFocus;
                this.NameTextBox.PreviewKeyDown += onNameTextBoxPreviewKeyDown;
            }

			// 색상 확인 캔버스
			if (this.CurrentColorCanvas != null)
			{
				this.CurrentColorCanvas.MouseDown += this.onColorThumbMouseDown;
				this.CurrentColorCanvas.MouseUp += this.onColorThumbMouseUp;
				// _object is never null here because initialize always assigns it, but its Color
				// is null when no valid channel was found, and changeColor then does nothing.
				this.changeColor(_object.Color);
				this.CurrentColorCanvas.ToolTip = new ToolTip { Content = Singleton<StringTable>.get()[32] };
			}

			// 색상 선택 캔버스
			Color color = this._object?.Color ?? Colors.White.clone();
			if (this.ColorSelectCanvas != null)
			{
                this.ColorSelectCanvas.SelectedColor = color.toColor();
				// ActualHeight is read before the height is forced to 0, so the expand animation
				// knows the full height to grow back to, in 15 steps.
				double height = this.ColorSelectCanvas.ActualHeight;
				this._animatedSize = new AnimatedSize(0.0, height, AnimatedSize.DEFAULT.FRAME_COUNT);
                this.ColorSelectCanvas.Height = 0;

                this.ColorSelectCanvas.FnPopUpMessageWindow = invokePopUpMessageWindow;
				this.ColorSelectCanvas.ColorComponentChanged += this.onColorCanvasColorComponentChanged;
				this.ColorSelectCanvas.ColorChanged += this.onColorCanvasColorChanged;

            }


            // 확인 버튼
            if (this.ConfirmButton != null)
			{
				this.ConfirmButton.Click += this.onConfirmButtonClicked;
				// Confirm starts with keyboard focus, so a suggested name and colour can be
				// accepted at once.
				System.Windows.Input.Keyboard.Focus(this.ConfirmButton);
			}

            // 취소 버튼
            if (this.CancelButton != null)
            {
                this.CancelButton.Click += onCancelButtonClicked;

                this.CancelButton.PreviewKeyDown += (s, ke) =>
                {
                    // Tab on Cancel wraps focus back to the name box, and the key counts as
                    // handled only if that focus move succeeds.
                    ke.Handled = (ke.Key == Key.Tab) && this.NameTextBox.Focus();
                };
            }
        }

        #endregion // Constructors & Destructor

        #region Handler
        /// <summary>
        /// 명칭 입력 텍스트 박스 처리 핸들러
        /// </summary>
        /// <param name="s">핸들러 호출자</param>
        /// <param name="e">이벤트 인자</param>
        private void onNameTextBoxPreviewKeyDown(object s, KeyEventArgs e)
        {
            Profile.printGeneral(3, "onNameTextBoxPreviewKeyDown : {0}", e.ImeProcessedKey.ToString());
            // Whitespace keys are swallowed here, so Tab has to move focus by hand below.
            e.Handled = e.Key.isWhiteSpace();
            // This flag is read by onNameTextBoxPreviewTextInput to tell IME-composed text from
            // plain typing.
            this._imeComposition = e.Key.isIMEProcessed();

            if (e.Key == Key.Tab)
            {
                (s as TextBox)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }

            if (e.Key == Key.Return)
            {
                confirm();
            }
        }

        /// <summary>
        /// 명칭 입력 텍스트 박스 포커스 수신 핸들러
        /// </summary>
        /// <param name="s">핸들러 호출자</param>
        /// <param name="e">이벤트 인자</param>
        private void onNameTextBoxGotFocus(object s, RoutedEventArgs e)
        {
            TextBox textBox = s as TextBox;
            if (textBox != null)
            {
                // The paste check is attached only while the box has focus and removed on
                // LostFocus, so it is never registered twice.
                DataObject.AddPastingHandler(textBox, onNameTextBoxPastingEventHandler);
            }
        }

        /// <summary>
        /// 명칭 입력 텍스트 박스 포커스 해제 핸들러
        /// </summary>
        /// <param name="s">핸들러 호출자</param>
        /// <param name="e">이벤트 인자</param>
        private void onNameTextBoxLostFocus(object s, RoutedEventArgs e)
        {
            TextBox textBox = s as TextBox;
            if (textBox != null)
            {
                DataObject.RemovePastingHandler(textBox, this.onNameTextBoxPastingEventHandler);
            }
        }

        /// <summary>
        /// 명칭 입력 텍스트 박스 클립보드 붙여넣기 처리 핸들러
        /// </summary>
        /// <param name="s">핸들러 호출자</param>
        /// <param name="e">이벤트 인자</param>
        private void onNameTextBoxPastingEventHandler(object s, DataObjectPastingEventArgs e)
        {
            if (e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
            {
                TextBox textBox = s as TextBox;
                string selected = textBox.SelectedText;
                string inserted = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;
                int curLen = textBox.Text?.Length ?? 0;
                int selLen = selected?.Length ?? 0;
                int insLen = inserted?.Length ?? 0;
                // Length after the paste replaces the selection, e.g. 10 chars with 3 selected
                // plus a 5-char paste gives 12.
                int nxtLen = curLen - selLen + insLen;
                if ('\t'.in_(inserted) || ' '.in_(inserted) || nxtLen > Singleton<Preference>.get().Object.NameLengthLimit)
                {
                    e.CancelCommand();
                }
            }
        }

        /// <summary>
        /// 명칭 입력 텍스트 박스 공백 이외의 문자 입력 처리 핸들러
        /// </summary>
        /// <param name="s">핸들러 호출자</param>
        /// <param name="e">이벤트 인자</param>
        private void onNameTextBoxPreviewTextInput(object s, TextCompositionEventArgs e)
        {
            Profile.printGeneral(3, "onNameTextBoxPreviewTextInput : {0}", e.Text);
            TextBox textBox = s as TextBox;
            if (textBox != null)
            {
                // 입력 후 (IME 조합 중 포함) 최대 명칭 길이 유지 처리
                string selected = textBox.SelectedText;
                int curLen = textBox.Text?.Length ?? 0;
                int selLen = selected?.Length ?? 0;
                int insLen = e.Text?.Length ?? 0;
                int nxtLen = curLen - selLen + insLen;
                if (!this._imeComposition)
                {
                    // Plain input refuses tabs, spaces and any result longer than the preference
                    // limit, counting the selection as replaced.
                    e.Handled = '\t'.in_(e.Text) || ' '.in_(e.Text) || nxtLen > Singleton<Preference>.get().Object.NameLengthLimit;
                }
                else
                {
                    // The composed character is already in Text at this point, so the overflow is
                    // removed after the fact.
                    Debug.Assert(e.Text.Length == 1);
                    if (e.TextComposition is FrameworkTextComposition textComposition)
                    {
                        int offset = textComposition.ResultOffset;
                        Profile.printGeneral(3, "Length : {0:D2}, IME Composition Finished on offset {1:D2} Text : {2} ", textBox.Text.Length, offset, textBox.Text);
                        // 조합 완료
                        if (textBox.Text.Length > Singleton<Preference>.get().Object.NameLengthLimit
                            && 0 < offset
                            && offset <= textBox.Text.Length)
                        {
                            // The character just before ResultOffset is the one the IME inserted,
                            // so it is dropped and the caret is put back where it was.
                            textBox.Text = textBox.Text.Remove(offset - 1, 1);
                            textBox.CaretIndex = offset - 1;
                            GeneralExtension.toggleRef(ref this._imeComposition);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 취소 버튼 이벤트 처리 핸들러
        /// </summary>
        /// <param name="s">핸들러 호출자</param>
        /// <param name="e">이벤트 인자</param>
        private void onCancelButtonClicked(object s, RoutedEventArgs e)
		{
			this.deny();
		}

		/// <summary>
		/// 확인 버튼 이벤트 처리 핸들러
		/// </summary>
		/// <param name="s">핸들러 호출자</param>
		/// <param name="e">이벤트 인자</param>
		private void onConfirmButtonClicked(object s, RoutedEventArgs e)
		{
			this.confirm();
		}

		/// <summary>
		/// 초기화 메소드
		/// </summary>
		/// <param name="parent">어버이</param>
		/// <param name="context">프라이버시 컨텍스트 인스턴스</param>
		/// <param name="selected">선택된 프라이버시 오브젝트 인스턴스</param>
		private void initialize(Window parent, PrivacyContext context, PrivacyObject selected)
		{
            this.Owner = parent;
			this._context = context;

            this._mode = -1;


            // System.Timers raises Elapsed on a pool thread at about 16 ms, so the tick handler
            // must marshal UI work to the Dispatcher.
            this._animateTimer = new Timer(16) { Enabled = false };
			this._animateTimer.Elapsed += this.onAnimateTimerTick;

            this.WindowStartupLocation = this.Owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;
            this.Loaded += this.onLoaded;

            // This placeholder, with no name, no colour and channel -1, is kept when there is no
            // context or no valid selected channel, and _mode then stays -1.
            PrivacyObject newObject = new PrivacyObject((string)null, (Color)null, -1, false);
			if (this._context != null)
			{
				int selectedChannel = this._context.Selected;
				ChannelSet sets = this._context.ChannelSet;

				List<PrivacyObject> objects = this._context.CurrentObjects;
				if (CAMERA.valid(selectedChannel))
				{
					if (selectedChannel.in_(sets))
					{
						this._mode = (selected == null) ? OBJECT_OPERATION.INSERT : OBJECT_OPERATION.UPDATE;

						if (selected == null)
						{
							// The default name is "#channel-ord" with a 1-based channel, e.g.
							// channel 0 whose last default index is 2 gives "#1-3".
							int ord = objects.count() > 0 ? objects.findLastIndexOfDefaultName() + 1 : 1;
							string name = string.Format("#{0}-{1}", selectedChannel + 1, ord);
							// The colours already in use are passed in, so a new object is
							// proposed a colour distinct from them.
							Color color = new Color().random(objects.transform(o => o.Color));
							bool reversed = this._context.Reversed;
							newObject.Channel = selectedChannel;
							newObject.Name = name;
							newObject.Color = color;
							newObject.Reversed = reversed;
						}
						else
						{
							// Two separate clones are taken: _prevObject keeps the original values
							// for the duplicate checks and the update event, while edits go to
							// _object.
							this._prevObject = selected.clone();
							newObject = selected.clone();
						}
					}
				}
			}
			this._object = newObject;
		}

		/// <summary>
		/// 색상 갱신 메소드
		/// </summary>
		/// <param name="color">프라이버시 오브젝트 마스킹 색상 인스턴스</param>
		private void changeColor(Color color)
		{
			if (color != null)
			{
                // Brushes are cached by packed RGB value, so repeated picks of one colour reuse
                // one brush.
                SafeBrushMap brushes = Singleton<ResourceMap>.get().ColorBrushes;
                COLOR rgb = color._value; 
                if (!brushes.contains((uint)rgb))
                {
                    brushes.set((uint)rgb, new SolidColorBrush(color.toColor()));
                }
                this.CurrentColorCanvas.Background = brushes.get((uint)rgb);
            }
		}

		/// <summary>
		/// 팝업 메시지 윈도우 호출 메소드
		/// </summary>
		private void invokePopUpMessageWindow(int headerCode, int messageCode, int titleCode, int usage = 0)
		{
			string headerStr = INDEX.valid(headerCode) ? Singleton<StringTable>.get()[headerCode] : null;
			string messageStr = INDEX.valid(messageCode) ? Singleton<StringTable>.get()[messageCode] : null;
			string titleStr = INDEX.valid(titleCode) ? Singleton<StringTable>.get()[titleCode] : null;
            int modal = 0;
            // Invoke at Send priority runs the message window synchronously on the window's own
            // thread, whichever thread the picker calls from.
            this.Dispatcher.Invoke(DispatcherPriority.Send, (Action)(() =>
            { 
			    new MessageWindow(this, headerStr, messageStr, titleStr, usage, modal, headerStr.isNullOrEmpty(), false); 
            }));
		}

		/// <summary>
		/// 색상 선택 캔버스 색상 요소 변경 핸들러
		/// </summary>
		/// <param name="s">핸들러 호출자</param>
		/// <param name="e">이벤트 인자</param>
		private void onColorCanvasColorComponentChanged(object s, ColorComponentChangedEventArgs e)
		{
			if (this._object != null)
			{
				switch (e.Type)
				{
					// Component edits change _object.Color in place, one channel at a time.
					case COLOR_TYPE.ALPHA_CHANNEL: this._object.Color.A = (int)e.New; break;
					case COLOR_TYPE.RED_CHANNEL: this._object.Color.R = (int)e.New; break;
					case COLOR_TYPE.GREEN_CHANNEL: this._object.Color.G = (int)e.New; break;
					case COLOR_TYPE.BLUE_CHANNEL: this._object.Color.B = (int)e.New; break;
				}
				this.changeColor(this._object.Color);
			}
		}

		/// <summary>
		/// 색상 선택 캔버스 색상 변경 핸들러
		/// </summary>
		/// <param name="s">핸들러 호출자</param>
		/// <param name="e">이벤트 인자</param>
		private void onColorCanvasColorChanged(object s, ColorChangedEventArgs e)
		{
			if (this._object != null && e.New != null && this._object.Color != e.New)
			{
				// The picker's colour is cloned, so later edits to the object do not change the
				// picker's instance.
				this._object.Color = e.New.clone();
				this.changeColor(this._object.Color);
			}
		}

		/// <summary>
		/// 색상 표시 캔버스 마우스 누르기 핸들러
		/// </summary>
		/// <param name="s">핸들러 호출자</param>
		/// <param name="e">이벤트 인자</param>
		private void onColorThumbMouseDown(object s, MouseButtonEventArgs e)
		{
			// A click counts only when both the press and the release land on the colour thumb.
			if (e.LeftButton == MouseButtonState.Pressed) this._prevLeft = MouseButtonState.Pressed;
		}

		/// <summary>
		/// 색상 표시 캔버스 마우스 뗴기 핸들러
		/// </summary>
		/// <param name="s">핸들러 호출자</param>
		/// <param name="e">이벤트 인자</param>
		private void onColorThumbMouseUp(object s, MouseButtonEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Released)
			{
				if (this._prevLeft == MouseButtonState.Pressed)
				{
					// A height of 0 means the picker is collapsed, so the click expands it;
					// otherwise it collapses.
					if (this.ColorSelectCanvas.ActualHeight == 0.0)
						this.animateIncrement();
					else
						this.animateDecrement();
				}
				this._prevLeft = MouseButtonState.Released;
			}
		}

		/// <summary>
		/// 색상 선택 캔버스 키우기 메소드
		/// </summary>
		private void animateIncrement()
		{
			this.animate();
		}

		/// <summary>
		/// 색상 선택 캔버스 줄이기 메소드
		/// </summary>
		private void animateDecrement()
		{
			this.animate(false);
		}

		/// <summary>
		/// 색상 선택 캔버스 애니메이션 처리 메소드
		/// </summary>
		/// <param name="incr">키우기 여부</param>
		private void animate(bool incr = true)
		{
			// The timer is stopped before the direction and index are reset, so a tick never steps
			// through a half-reset sequence, and clicking mid-animation restarts it from its
			// start.
			this._animateTimer.Stop();
			this._animatedSize.Inc = incr;
			this._animatedSize.resetIndex();
			this._animateTimer.Start();
		}

		/// <summary>
		/// 색상 선택 캔버스 애니메이션 갱신 핸들러
		/// </summary>
		/// <param name="s">핸들러 호출자</param>
		/// <param name="e">이벤트 인자</param>
		private void onAnimateTimerTick(object s, ElapsedEventArgs e)
		{
			if (this._animatedSize.moveNext())
            {
                double amount = this._animatedSize.current();
                Action action = () =>
                {
                    Profile.printGeneral(1, "onAnimateTimer {0}({1})", this._animatedSize.Inc ? "Increase" : "Decrease", amount);
                    this.ColorSelectCanvas.Height = amount;
                };

                // This is a synchronous Invoke, so the timer thread waits until the height has
                // been applied.
                this.Dispatcher.Invoke(DispatcherPriority.Send, action);
            }
			else
            {
                // The timer stops itself once the size sequence is exhausted.
                this._animateTimer.Stop();
            }
		}
		#endregion //  Handler
		#region Methods
		/// <summary>
		/// 사전 검사 메소드
		/// </summary>
		/// <returns> 오브젝트 이름 및 색상 전체 목록에 기존 오브젝트 이름 및 색상 존재 여부 판별 값 </returns>
		protected bool validate()
        {
			bool result = false;
			int msgcd = -1;

			if (this._object != null && this._context != null)
			{
				string name = this.NameTextBox.Text;

				List<PrivacyObject> objects = this._context.CurrentObjects;

				// 명칭
				result = !objects.Any(obj => obj.Name == name) || (this._mode == OBJECT_OPERATION.UPDATE && name == this._prevObject.Name);
				if (!result) msgcd = 93;
				else
				{
					// Checks run in a fixed order: duplicate name (93), then length 1 to the limit
					// (118), then duplicate colour (92). Only the first failure is reported.
					result = name.Length > 0 && name.Length <= Singleton<Preference>.get().Object.NameLengthLimit;
					if (!result) msgcd = 118;
					else
					{
						// The name is written to the object only after both name checks pass.
						this._object.Name = this.NameTextBox.Text;
                        Color color = _object.Color;
                        // 색상
						result = !objects.Any(obj => obj.Color == color) || (this._mode == OBJECT_OPERATION.UPDATE && color == this._prevObject.Color);
						if (!result) msgcd = 92;
					}
				}
			}

			// A single popup shows whichever check failed first.
			if (!result) this.invokePopUpMessageWindow(-1, msgcd, -1, 0);
			return result;
        }

		/// <summary>
		/// 확인 메소드
		/// </summary>
		protected void confirm()
        {
			// This assigns, then tests: _result records the validation outcome.
			if (this._result = this.validate())
			{
                // The hash is refreshed before listeners see the object.
                this._object.updateHash();
				this.PrivacyObjectUpdated?.Invoke(this, new PrivacyObjectUpdateEventArgs(this._prevObject, this._object));
                // DialogResult may only be set on a window shown modally.
                if (this.isModalWindow()) 
                    this.DialogResult = true;

				this.close();
			}
		}

		/// <summary>
		/// 취소 메소드
		/// </summary>
		protected void deny()
        {
			this._result = false;
			this.close();
		}

		/// <summary>
		/// 윈도우 닫기 메소드
		/// </summary>
		protected void close()
		{
			// A modeless window is hidden rather than closed, so the same instance can be shown
			// again.
			if (this.isModalWindow())
				this.Close();
			else
				this.Hide();
		}
        #endregion // Methods

        #region Overrided Methods
        /// <summary>
        /// 윈도우 닫기 재정의 메소드
        /// </summary>
        /// <param name="e">이벤트 인자</param>
        protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
		}
		#endregion // Overrided Methods
	}
}

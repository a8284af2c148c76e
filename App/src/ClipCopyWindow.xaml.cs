/*
 * Exports part of a clip in one of two ways: as a password-protected clip copy through ClipCopier,
 * which is handed a MetaDataWriter, or as an encoded video file through VideoSaver. The
 * _saveAsVideo flag decides which path the Copy button and the Enter key take. The constructor
 * clones the camera set, records the designed heights of the grid rows, collapses optional rows
 * and wires handlers; onLoaded then sets the mode radios, the date pickers and the starting scope.
 * Both start methods validate input, pick and check a target path, start the worker and pump the
 * dispatcher until it reports Done, while worker callbacks are marshalled through the Dispatcher
 * to update progress, controls and dialogs. Optional rows are shown or hidden by switching a row
 * between its recorded pixel height and zero star and moving the window height by the same amount,
 * so the heights must be recorded before any row is collapsed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;

using sdk;
using Range = sdk.Range;

namespace solnevo
{
    /**
     * @namespace solnevo
     * @class ClipCopyWindow
     * @brief 클립 복사 윈도우
     **/
    public partial class ClipCopyWindow : Window
    {
        #region fields

        #region data

        #region boxes

        /// <summary>
        /// Current export mode: false for clip copy, true for save-as-video. The Copy button, the
        /// Enter key, the close warning and the channel-count limit all branch on it. onLoaded may
        /// force it to false, and onCheckChanged sets it from the video radio after a mode switch.
        /// </summary>
        private bool _saveAsVideo = false;

        #endregion

        #region property backing stores

        /// <summary>
        /// Scope - 대상 범위
        /// </summary>
        private Scope _scope;

        /// <summary>
        /// Time - 대상 시작 시점
        /// </summary>
        private Time _begin;

        /// <summary>
        /// Time - 대상 종료 시점 
        /// </summary>
        private Time _end;

        /// <summary>
        /// ChannelSet - 카메라셋
        /// 기본값: 클라이언트와 메인창(Main window)서 공유하는 카메라셋
        /// </summary>
        private ChannelSet _cameras;

        /// <summary>
        /// ChannelSet - 대상 카메라셋
        /// 트리뷰에서 사용자가 선택한 카메라셋
        /// </summary>
        private ChannelSet _targetCameras;

        /// <summary>
        /// The parent as passed, kept even when it was hidden and so not made Owner.
        /// showCompletionDialog checks its visibility again and, if it is visible, anchors the
        /// completion dialog to its bottom-right corner.
        /// </summary>
        private Window _parent;

        /// <summary>
        /// bool - 강제 종료 여부
        /// true - 강제 종료 시도
        /// false - 일반 종료 시도
        /// 기본값: false
        /// </summary>
        private bool _forceClose = false;

        #endregion

        #region controls

        #region rows

        /// <summary>
        /// Row Length 관리를 위해
        /// 좌우로 cell이 쪼개져 있어 한번에 열고 닫을수 없어
        /// 각 row를 각각 접게 됨.
        /// 그래서 각 cell별 모가 최대 세로 폭 기록
        /// </summary>
        private double _featureSelectionHeight;

        /// <summary>
        /// Designed height of the target-file row of MainGrid, recorded by
        /// measureControlsVerticalLength. foldGridFilePath restores the row to this height and
        /// moves the window height by it; a recorded 0 makes that fold method do nothing.
        /// </summary>
        private double _filePathRowHeight;

        /// <summary>
        /// Designed height of the data-inclusion row. foldGridDataInclude uses it both as the
        /// restored row height and as the window height change, and skips folding when it is 0.
        /// </summary>
        private double _gridDataIncludeHeight;

        /// <summary>
        /// Designed height of the split-clip-file row, used the same way by foldGridSplitClipFile.
        /// </summary>
        private double _gridSplitClipFileHeight;

        /// <summary>
        /// Designed height of the save-as-video row of WholeGrid. It is read before
        /// collapseSaveAsVideoWidgets sets that row to zero star, which is why foldSaveAsVideo can
        /// later restore the row from this value.
        /// </summary>
        private double _saveAsVideoRowHeight;

        /// <summary>
        /// Designed height of the password row, used by foldPasswordInput when clip-copy mode is
        /// entered or left.
        /// </summary>
        private double _passwordInputRowHeight;

        /// <summary>
        /// Full designed height of the expiration row, including its warning sub-row.
        /// foldGridExpiration subtracts the warning height from it when the clip carries
        /// time-expiration info.
        /// </summary>
        private double _expirationRowHeight;

        /// <summary>
        /// Height of the warning sub-row inside GridExpiration. When the clip has expiration info,
        /// this amount is taken off both the expiration row and the window; e.g. a 120 row with a
        /// 30 warning unfolds to 90.
        /// </summary>
        private double _expirationWarningRowHeight;

        /// <summary>
        /// Designed height of the COMMON row of WholeGrid, recorded with the others. The fold
        /// methods adjust the COMMON row from its current height rather than from this value.
        /// </summary>
        private double _mainRowHeight;

        #endregion rows

        #region treeviews

        /// <summary>
        /// ChannelItemViewModel
        /// ChannelsTV의 초기화에 사용되는 ViewModel
        /// </summary>
        private ChannelItemViewModel _treeViewModel;

        /// <summary>
        /// ChannelItemViewModel, 
        /// _treeViewModel에서 카메라 트리뷰의 최상위 카테고리의 ViewModel
        /// </summary>
        private ChannelItemViewModel _rootViewModel;

        #endregion

        #region checkboxes

        /// <summary>
        /// CheckBoxViewModel<CheckBoxDataObject>
        /// IncludeAudioChkBox의 초기화에 사용되는 ViewModel
        /// </summary>
        private CheckBoxViewModel<CheckBoxDataObject> _incAudioViewModel;

        #endregion

        #region password input

        /// <summary>
        /// PasswordToggleBoxViewModel
        /// GridPassword의 데이타 컨텍스트로 사용되는 View model
        /// </summary>
        private PasswordToggleBoxViewModel _passwordViewModel;

        #endregion

        #region clip info

        /// <summary>
        /// Clip - 클립
        /// </summary>
        private Clip _clip;
        #endregion

        #region etc

        /// <summary>
        /// bool
        /// VersionInfo.UseFixedFilePathForClipCopy
        /// </summary>
        private bool _useFixedPathForClipCopy = false;

        /// <summary>
        /// string
        /// VersionInfo.FixedFilePath
        /// </summary>
        private string _fixedFilePath;

        #endregion

        #region services

        /// <summary>
        /// 프라이버시 컨텍스트
        /// </summary>
        private PrivacyContext _context;

        /// <summary>
        /// Optional screen pane. startSaveVideoImpl asks it for the pane hosting the selected
        /// camera and takes that pane's last frame as the video start spot and preview size. When
        /// it is null there is no start spot and no preview.
        /// </summary>
        private ScreenPane _screen;

        /// <summary>
        /// WebLogger 객체
        /// </summary>
        private WebLogger _webLogger;

        /// <summary>
        /// 클립 복사 작업 객체 
        /// </summary>
        private ClipCopier _clipCopier;

        /// <summary>
        /// 메타 데이터 쓰기 작업 객체
        /// </summary>
        private MetaDataWriter _metaDataWriter;

        /// <summary>
        /// 클립 복사 직후 수행할 예약 함수
        /// </summary>
        private System.Action _reservedAction;
        #endregion

        #region video

        /// <summary>
        /// Video saver, created on the first save-as-video run and reused afterwards through
        /// reset() and a new Option, so its callbacks are bound only once.
        /// </summary>
        VideoSaver _saver;

        /// <summary>
        /// Preview host window for the video saver. It is created only when preview is supported
        /// and the last frame has a non-zero size. This class never clears it, so once it exists
        /// its handle is passed to every later save that supports preview.
        /// </summary>
        Win32HostWindow _preview;
        #endregion

        #endregion

        #endregion

        #region constructor

        /// <summary>
        /// 클립 복사 윈도우 생성
        /// </summary>
        public ClipCopyWindow(Window parent, Clip clip, PrivacyContext context = null, ScreenPane screen = null, bool saveAsVideo = false)
            : this(parent, clip, context, screen, null, null, null, saveAsVideo)
        { }

        /// <summary>
        /// Target path of the current run. The start methods clear it when the chosen path is
        /// rejected and set it to a copy of the accepted path just before the worker starts; the
        /// Impl methods read it into the worker options.
        /// </summary>
        private string _path = "";

        /// <summary>
        /// Password to embed in the clip copy: the entered password after _clip.reviseClipPassword
        /// has processed it.
        /// </summary>
        private string _password = "";

        /// <summary>
        /// Controls switched together by enableClipCopyControls while a clip copy runs; filled once
        /// by collectClipCopyControls in the constructor.
        /// </summary>
        private List<Control> _clipCopyControls = new List<Control>();

        /// <summary>
        /// Controls switched together by enableSaveAsVideoControls during a video save; filled once
        /// by collectSaveAsVideoControls.
        /// </summary>
        private List<Control> _saveAsVideoControls = new List<Control>();

        /// <summary>
        /// Player path chosen by VersionInfo for the clip's Generation; passed unchanged into
        /// ClipCopyOption.PlayerPath.
        /// </summary>
        private string _playerPath = "";

        /// <summary>
        /// 클립 복사 윈도우 생성
        /// </summary>
        public ClipCopyWindow(Window parent = null,
                              Clip clip = null,
                              PrivacyContext context = null,
                              ScreenPane screen = null,
                              ChannelSet chs = null,
                              Time begin = null,
                              Time end = null,
                              bool saveAsVideo = false)
        {
            // Must run first: every later step reads or changes named controls and row definitions
            // that are created from the XAML.
            this.InitializeComponent();

            _parent = parent;

            if(parent != null)
            {
                // WPF does not let a window that has never been shown become another window's
                // Owner, so a hidden parent is not used as Owner, and the window then centres on
                // the screen instead of on the parent.
                this.Owner = (parent.IsVisible == true) ? parent : null;
                this.WindowStartupLocation = (this.Owner != null) ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            }

            _clip = clip;

            _saveAsVideo = saveAsVideo;

            // Falls back to the shared PrivacyContext singleton when no context is passed. Later
            // steps read ChannelSet and privacy info from whichever context is chosen here.
            _context = (context != null) ? context : Singleton<PrivacyContext>.get();

            _screen = screen;

            // Requires a non-null clip: its Generation, cast to int, picks the player path from
            // VersionInfo.
            _playerPath = Singleton<VersionInfo>.get().playerPath((int)clip.Generation);

            _path = "";

            // A scope is built only when both begin and end are given. Otherwise it stays an empty
            // Scope, and onLoaded, seeing it invalid, falls back to the clip's own scope.
            _scope = ((begin != null) && (end != null)) ?
                new Scope((Spot)begin, (Spot)end) : new Scope()
            ;

            // Cloned so that tree-view edits and later reassignments never alter the set shared
            // with the caller or the context. _targetCameras starts as a second copy and is
            // replaced by the tree-view selection whenever an export starts.
            _cameras = ((chs != null) ? chs : _context.ChannelSet).clone();

            _targetCameras = _cameras.clone();

            // 레이어드 창의 경우 헤더 부분 높이를 측정할 수가 없으므로,
            // 각 열(row)의 높이를 반드시 수동으로 초기화 해 주어야 함
            measureControlsVerticalLength();

            // MIVENIX, BType에 대해서만
            if (Singleton<VersionInfo>.get().IsMIVENIX || Singleton<VersionInfo>.get().IsBType)
            {
                // Hides the feature-selection row and shrinks the window by its height. This
                // relies on measureControlsVerticalLength having recorded that height just before.
                collapseFeatureSelection();
            }

            // Every window starts at clip-copy size: the video row is collapsed here and is
            // unfolded only by flipMode when video mode is entered.
            collapseSaveAsVideoWidgets();

            // The lists for bulk enabling and disabling are built after InitializeComponent,
            // because they hold the named control instances.
            collectClipCopyControls();

            collectSaveAsVideoControls();

            // Registers the window and button handlers; the date-picker handlers are added later,
            // in onLoaded.
            eventHandlerRegister();

            // GridChannelsTV 구성
            initializeChannelTreeView(_cameras);

            // PwdBox 구성
            initializePasswordInput();

            // IncludeChkBox 구성
            initializeAudioInclusionCheckBox();

            // 클립 파일 분할 처리 
            intializeClipFileSplitOption();

            // VersionInfo
            _useFixedPathForClipCopy = Singleton<VersionInfo>.get().UseFixedFilePathForClipCopy;
            // The fixed-path settings are read last. onLoaded uses _useFixedPathForClipCopy to
            // decide whether the file-name row is shown, and both start methods use the two values
            // to build the target path.
            _fixedFilePath = Singleton<VersionInfo>.get().FixedFilePath;
        }
        #endregion


        #region inits

        /// <summary>
        /// 카메라셋에 포함된 모든 카메라의 번호(0-based 인덱스)를 이용하여 
        /// 카메라 트리뷰를 구성
        /// 
        /// 루트카메라
        /// >> 채널 1
        /// >> 채널 2
        ///    .
        ///    .
        ///    .
        /// 
        /// </summary>
        private void initializeChannelTreeView(ChannelSet chs)
        {
            // 출력 CheckBox List 생성
            ChannelItemDataObject rootDataObject = new ChannelItemDataObject(-1, Singleton<StringTable>.get()[STR.ALL_CHANNELS]);

            // Explicit conversion of the set to its 0-based channel numbers. A null array leaves
            // the 'all channels' node without children.
            int[] channels = (int[])chs;

            // Real camera titles are used only when the clip allows it; a null clip means default
            // names for every channel.
            bool useActualCameraTitle = _clip?.UseActualCameraTitle ?? false;

            if (channels != null)
            {
                for (int i = 0; i < channels.Length; i++)
                {
                    string channelName = "";

                    if (useActualCameraTitle == true)
                    {
                        // Reads the i-th channel number with 0 as the fallback, then looks that
                        // number up in the clip's title map.
                        int channel = channels.at(i, 0);
                        Dictionary<int, string> cameraTitles = _clip?.CameraTitles;

                        if ((cameraTitles != null) && (cameraTitles?.contains(channel) == true))
                        {
                            channelName = cameraTitles?.at(channel) ?? "";
                        }
                    }

                    // A channel without a non-empty title gets the generic name with a 1-based
                    // number: channel 0 becomes '<CHANNEL string> 1', and channel 15 becomes
                    // '<CHANNEL string> 16'.
                    if (channelName.isNullOrEmpty() == true)
                    {
                        // 기본 채널 이름 사용
                        channelName = $"{Singleton<StringTable>.get()[STR.CHANNEL]} {(channels[i] + 1):D}";
                    }

                    var subDataObject = new ChannelItemDataObject(channels[i], channelName);
                    rootDataObject.SubChannels.Add(subDataObject);
                }
            }
            // The tree's DataContext is a hidden wrapper whose only child is the 'all channels'
            // node. Other methods rely on this shape: _rootViewModel is Children[0], and
            // targetCameras, enableAudioIfValid and toggleChannelTreeViewItemsLimitation find the
            // node by comparing its Name with the ALL_CHANNELS string.
            ChannelItemDataObject invrootDataObject = new ChannelItemDataObject(-1, "invalid");
            invrootDataObject.SubChannels.Add(rootDataObject);

            _treeViewModel = new ChannelItemViewModel(invrootDataObject);
            _rootViewModel = _treeViewModel.Children[0] as ChannelItemViewModel;

            // CheckBox가 있는 TreeView 그리기 
            ChannelsTV.BeginInit();
            ChannelsTV.DataContext = _treeViewModel;
            ChannelsTV.EndInit();
        }

        /// <summary>
        /// PwdBox 컨트롤 초기화
        /// </summary>
        private void initializePasswordInput()
        {
            question_png.Source = Singleton<ResourceMap>.get().Images?[IMAGE_ID.QUESTION];

            // Without a password rule, both boxes show a tooltip about the 1 to 16 character
            // length and the rule button is hidden. Hidden, unlike Collapsed, keeps the button's
            // layout space.
            if (Singleton<VersionInfo>.get().HasPasswordRule == false)
            {
                PwdBoxBorder.ToolTip = new ToolTip();
                (PwdBoxBorder.ToolTip as ToolTip).Content = Singleton<StringTable>.get()[STR.PASSWORD_SHOULD_BE_IN_LENGTH_OF_1_TO_16];

                ConfirmBoxBorder.ToolTip = new ToolTip();
                (ConfirmBoxBorder.ToolTip as ToolTip).Content = Singleton<StringTable>.get()[STR.PASSWORD_SHOULD_BE_IN_LENGTH_OF_1_TO_16];

                RuleBtn.Visibility = System.Windows.Visibility.Hidden;
            }

            // Puts keyboard focus on the password box so the user can type at once; onKeyDown
            // starts a copy when Enter is pressed in this box.
            PwdBox.Focus();
        }

        /// <summary>
        /// IncludeAudioChkBox 컨트롤 초기화
        /// </summary>
        private void initializeAudioInclusionCheckBox()
        {
            // Audio starts unchecked. IncludeAudio reads this view model, and the box itself is
            // enabled only while exactly one channel is selected.
            _incAudioViewModel = new CheckBoxViewModel<CheckBoxDataObject>(new CheckBoxDataObject(false));
            IncludeAudioChkBox.DataContext = _incAudioViewModel;
        }

        /// <summary>
        /// SplitFileSizeCbx 컨트롤 초기화
        /// </summary>
        private void intializeClipFileSplitOption()
        {
            var splitFileSizeObjs = new List<DescriptionDataObject_<UInt64>>();
            var splitFileSizes = ClipCopyOption.PresetSplitSizes;

            if ((int)Singleton<VersionInfo>.get().Oem == 9001)
            {
                // OEM code 9001 gets an extra 20 MiB preset at the top of the list. Presets larger
                // than 1 GiB are dropped for it.
                var split9001_20M = new ClipCopyOption.PRESET.SPLIT_SIZE(ClipCopyOption.PRESET.SPLIT_SIZE.SZ_020_MB);
                splitFileSizeObjs.add(new DescriptionDataObject_<UInt64>((UInt64)split9001_20M,
                    $"({Singleton<StringTable>.get()[STR.FOR_EXPORT]}) {split9001_20M}"));
            }

            // Adds every preset with its own ToString label, in the order of PresetSplitSizes. For
            // OEM 9001 a preset such as 3 GiB fails the 1 GiB test and is left out.
            foreach (var split in splitFileSizes)
            {
                if ((int)Singleton<VersionInfo>.get().Oem == 9001 && (UInt64)split > ClipCopyOption.PRESET.SPLIT_SIZE.SZ_001_GB)
                {
                    continue;
                }

                splitFileSizeObjs.Add(new DescriptionDataObject_<UInt64>((UInt64)split, split.ToString()));
            }            

            // 디폴트 값 기본 3GB, 특정 OEM은 1GB
            UInt64 defaultPresetSize = 
                ((int)Singleton<VersionInfo>.get().Oem == 9001) ? ClipCopyOption.PRESET.SPLIT_SIZE.SZ_001_GB : ClipCopyOption.PRESET.SPLIT_SIZE.SZ_003_GB;

            // Picks the entry whose size equals the default (1 GiB for OEM 9001, 3 GiB otherwise).
            // If no entry matches, Find returns null and the combo starts with that null as its
            // current item.
            var defaultPreset = splitFileSizeObjs.Find(obj => obj.Value == defaultPresetSize);
            SplitFileSizeCbx.DataContext = new ComboBoxItemViewModel<DescriptionDataObject_<UInt64>>(splitFileSizeObjs, defaultPreset);
            // Shares onSelectionChanged with the video combos, but that handler reacts only to
            // CompressionCbx and CompressionOptionCbx, so nothing happens there for this combo.
            // The chosen size is read from SelectedItem when the copy starts.
            SplitFileSizeCbx.SelectionChanged += onSelectionChanged;
        }
        #endregion inits

        #region event handlers

        /// <summary>
        /// 컨트롤들의 이벤트 핸들러 등록
        /// </summary>
        private void eventHandlerRegister()
        {
            // Loaded, Closing and KeyDown are attached to the window itself, so sender in those
            // handlers is the window.
            this.Loaded += onLoaded;
            this.Closing += onClosing;
            this.KeyDown += onKeyDown;
            this.CopyBtn.Click += onCopyButtonClicked;
            this.CancelBtn.Click += onCancelButtonClicked;
            this.CloseBtn.Click += onCloseButtonClicked;
            this.RuleBtn.Click += onRuleButtonClicked;

            // Checked and Unchecked both go to one handler, which enables a date picker exactly
            // when its checkbox is cleared.
            this.BeginChk.Checked += onCheckStatusChanged;
            this.BeginChk.Unchecked += onCheckStatusChanged;
            this.EndChk.Checked += onCheckStatusChanged;
            this.EndChk.Unchecked += onCheckStatusChanged;
        }
        #endregion event handlers

        /// <summary>
        /// MainGrid의 Row 세로폭 측정
        /// 세로폭들을 조회한 이유는 Expander 측정 안되서 수동으로 측정함
        /// (_featureSelectionHeight, _filePathRowHeight, _gridDataIncludeHeight, _gridSplitClipFileHeight, _saveAsVideoRowHeight, _passwordInputRowHeight가 사용처) 
        /// </summary>
        private void measureControlsVerticalLength()
        {
            // Must run before any row is collapsed. Collapsing sets a row to zero star, and a
            // later read would return that star factor of 0 instead of the designed pixel height;
            // each fold method treats a recorded 0 as 'cannot fold'.
            this._featureSelectionHeight = WholeGrid.RowDefinitions[WHOLE_GRID_ROWS.FEATURE_SELECTION].Height.Value;
            this._mainRowHeight = WholeGrid.RowDefinitions[WHOLE_GRID_ROWS.COMMON].Height.Value;
            this._filePathRowHeight = MainGrid.RowDefinitions[MAIN_GRID_ROWS.TARGET_FILE].Height.Value;
            this._gridDataIncludeHeight = MainGrid.RowDefinitions[MAIN_GRID_ROWS.DATA_INCLUSION].Height.Value;
            this._gridSplitClipFileHeight = MainGrid.RowDefinitions[MAIN_GRID_ROWS.SPLIT_CLIP_FILE].Height.Value;
            this._expirationRowHeight = MainGrid.RowDefinitions[MAIN_GRID_ROWS.EXPIRATION].Height.Value;
            this._expirationWarningRowHeight = GridExpiration.RowDefinitions[EXPIRATION_GRID_ROWS.WARNING].Height.Value;
            this._saveAsVideoRowHeight = WholeGrid.RowDefinitions[WHOLE_GRID_ROWS.SAVE_VIDEO].Height.Value;
            this._passwordInputRowHeight = MainGrid.RowDefinitions[MAIN_GRID_ROWS.PASSWORD].Height.Value;
        }

        /// <summary>
        /// 기능 선택 콤보 박스가 있는 칸의 높이 조절 
        /// </summary>
        private void collapseFeatureSelection()
        {
            // A zero-star row gets no share of the space, so it disappears. The grid is also
            // disabled, so its controls cannot take keyboard focus while they are invisible.
            WholeGrid.RowDefinitions[WHOLE_GRID_ROWS.FEATURE_SELECTION].Height = new GridLength(0, GridUnitType.Star);

            this.MinHeight -= this._featureSelectionHeight;
            this.Height -= this._featureSelectionHeight;

            FeatSelectGrid.setEnabled(false);
        }

        /// <summary>
        /// 동영상 정보 입력 컨트롤 숨기기
        /// </summary>
        private void collapseSaveAsVideoWidgets()
        {
            // Unlike collapseFeatureSelection, this leaves the controls enabled. flipMode can
            // unfold the row again through foldSaveAsVideo, which restores the recorded height.
            WholeGrid.RowDefinitions[WHOLE_GRID_ROWS.SAVE_VIDEO].Height = new GridLength(0, GridUnitType.Star);

            this.MinHeight -= this._saveAsVideoRowHeight;
            this.Height -= this._saveAsVideoRowHeight;
        }

        /// <summary>
        /// 패스워드 입력 컨트롤 숨기기 / 드러내기
        /// </summary>
        /// <param name="unfold"></param>
        private void foldPasswordInput(bool unfold = false)
        {
            // A recorded height of 0 leaves the row untouched.
            if (this._passwordInputRowHeight > 0)
            {
                // A star height means the row is folded. The row changes only when its state
                // differs from the request: IsStar true with unfold true, or IsStar false with
                // unfold false. Repeating a request is therefore a no-op and never moves the
                // window height twice.
                if (MainGrid.RowDefinitions[MAIN_GRID_ROWS.PASSWORD].Height.IsStar == unfold)
                {
                    MainGrid.RowDefinitions[MAIN_GRID_ROWS.PASSWORD].Height =
                        (unfold == true) ? new GridLength(this._passwordInputRowHeight) : new GridLength(0, GridUnitType.Star);

                    // The new height is based on ActualHeight, and MinHeight is set to the same
                    // value so the window cannot be smaller than its content. E.g. ActualHeight
                    // 600 with a 40 row gives 640 when unfolding and 560 when folding.
                    this.Height = this.MinHeight = this.ActualHeight + ((unfold == true) ? 1 : -1) * this._passwordInputRowHeight;

                    RowDefinition mainRow = WholeGrid.RowDefinitions[WHOLE_GRID_ROWS.COMMON];

                    // A star-sized COMMON row absorbs the change by itself. A fixed-height one
                    // must grow or shrink by the same amount, or the password row would be clipped
                    // or leave a gap.
                    if (mainRow.Height.IsStar == false)
                    {
                        mainRow.Height = new GridLength(mainRow.Height.Value + ((unfold == true) ? 1 : -1) * this._passwordInputRowHeight);
                    }
                }
            }
        }

        /// <summary>
        /// 동영상 정보 입력 컨트롤 숨기기 / 드러내기
        /// </summary>
        /// <param name="unfold"></param>
        private void foldSaveAsVideo(bool unfold = false)
        {
            bool canFold = (this._saveAsVideoRowHeight > 0);
            // Checks that the SAVE_VIDEO index lies within the rows actually defined in WholeGrid
            // before indexing into them.
            bool hasSaveAsVideo = Enumerable.Contains(Range.by_count(0, WholeGrid.RowDefinitions.Count), WHOLE_GRID_ROWS.SAVE_VIDEO);

            if (canFold && hasSaveAsVideo)
            {
                RowDefinition saveAsVideo = WholeGrid.RowDefinitions[WHOLE_GRID_ROWS.SAVE_VIDEO];
                // Same state test as the other fold methods. The video row is a direct row of
                // WholeGrid, so only the window height changes and the COMMON row is left alone.
                if (saveAsVideo.Height.IsStar == unfold)
                {
                    saveAsVideo.Height = (unfold == true) ? new GridLength(this._saveAsVideoRowHeight) : new GridLength(0, GridUnitType.Star);
                    this.Height = this.MinHeight = this.ActualHeight + ((unfold == true) ? 1 : -1) * this._saveAsVideoRowHeight;
                }
            }
        }

        /// <summary>
        /// 파일 경로 입력 컨트롤 숨기기 / 드러내기
        /// </summary>
        /// <param name="unfold"></param>
        private void foldGridFilePath(bool unfold = false)
        {
            // A no-op when the recorded height is 0 or the row already has the requested state.
            // onLoaded reaches it through DisplayFilePath and unfolds the row only when a fixed
            // path is in use.
            if (this._filePathRowHeight > 0)
            {
                if (MainGrid.RowDefinitions[MAIN_GRID_ROWS.TARGET_FILE].Height.IsStar == unfold)
                {
                    MainGrid.RowDefinitions[MAIN_GRID_ROWS.TARGET_FILE].Height =
                        (unfold == true) ? new GridLength(this._filePathRowHeight) : new GridLength(0, GridUnitType.Star);

                    this.Height = this.MinHeight = this.ActualHeight + ((unfold == true) ? 1 : -1) * this._filePathRowHeight;

                    RowDefinition mainRow = WholeGrid.RowDefinitions[WHOLE_GRID_ROWS.COMMON];

                    if (mainRow.Height.IsStar == false)
                    {
                        mainRow.Height = new GridLength(mainRow.Height.Value + ((unfold == true) ? 1 : -1) * this._filePathRowHeight);
                    }
                }
            }
        }

        /// <summary>
        /// 데이터 포함 옵션 컨트롤 숨기기 / 드러내기
        /// </summary>
        /// <param name="unfold"></param>
        private void foldGridDataInclude(bool unfold = false)
        {
            // Shown only in video mode, because flipMode and onLoaded pass the video flag. Uses
            // the same state test and the same window and COMMON-row adjustment as
            // foldPasswordInput.
            if (this._gridDataIncludeHeight > 0)
            {
                RowDefinition foldTarget = MainGrid.RowDefinitions[MAIN_GRID_ROWS.DATA_INCLUSION];

                if (foldTarget.Height.IsStar == unfold)
                {
                    foldTarget.Height = (unfold == true) ? new GridLength(this._gridDataIncludeHeight) : new GridLength(0, GridUnitType.Star);

                    this.Height = this.MinHeight = this.ActualHeight + ((unfold == true) ? 1 : -1) * this._gridDataIncludeHeight;

                    RowDefinition mainRow = WholeGrid.RowDefinitions[WHOLE_GRID_ROWS.COMMON];

                    if (mainRow.Height.IsStar == false)
                    {
                        mainRow.Height = new GridLength(mainRow.Height.Value + ((unfold == true) ? 1 : -1) * this._gridDataIncludeHeight);
                    }
                }
            }
        }

        /// <summary>
        /// 클립파일 분할 저장 옵션 숨기기 / 감추기
        /// </summary>
        /// <param name="unfold"></param>
        private void foldGridSplitClipFile(bool unfold = false)
        {
            // Shown only in clip-copy mode; the mechanics are the same as in the other MainGrid
            // fold methods.
            if (this._gridSplitClipFileHeight > 0)
            {
                RowDefinition foldTarget = MainGrid.RowDefinitions[MAIN_GRID_ROWS.SPLIT_CLIP_FILE];

                if (foldTarget.Height.IsStar == unfold)
                {
                    foldTarget.Height = (unfold == true) ? new GridLength(this._gridSplitClipFileHeight) : new GridLength(0, GridUnitType.Star);

                    this.Height = this.MinHeight = this.ActualHeight + ((unfold == true) ? 1 : -1) * this._gridSplitClipFileHeight;

                    RowDefinition mainRow = WholeGrid.RowDefinitions[WHOLE_GRID_ROWS.COMMON];

                    if (mainRow.Height.IsStar == false)
                    {
                        mainRow.Height = new GridLength(mainRow.Height.Value + ((unfold == true) ? 1 : -1) * this._gridSplitClipFileHeight);
                    }
                }
            }
        }

        /// <summary>
        /// 클립파일 만료 정보 컨트롤 숨기기 / 감추기
        /// </summary>
        /// <param name="unfold"></param>
        private void foldGridExpiration(bool unfold = false, bool initial=false)
        {
            // The expiration row has two sizes: the full recorded height, or that height minus the
            // warning sub-row when the clip has time-expiration info. The initial pass, used once
            // from onLoaded, shapes the row for this clip; the normal pass then folds or unfolds
            // it.
            if (this._expirationRowHeight > 0)
            {
                RowDefinition foldTarget = MainGrid.RowDefinitions[MAIN_GRID_ROWS.EXPIRATION];

                // The state is captured before the initial pass, so the normal pass compares
                // against the row as it was on entry, not against the height the initial pass has
                // just set.
                bool folded = foldTarget.Height.IsStar;

                double unfoldHeight = this._expirationRowHeight;

                bool hasTimeExpirationInfo = _clip?.hasTimeExpirationInfo() ?? false;

                if (hasTimeExpirationInfo == true)
                {
                    unfoldHeight = this._expirationRowHeight - this._expirationWarningRowHeight;
                }

                // Initial pass: sets the row to the trimmed height and moves the window by the
                // warning height only. Traced with a 120 row, a 30 warning and expiration info:
                // the row becomes 90 and the window shrinks by 30; the row was not star on entry,
                // so with unfold true the normal pass does nothing.
                if(initial == true)
                {
                    foldTarget.Height = (unfold == true) ? new GridLength(unfoldHeight) : new GridLength(0, GridUnitType.Star);

                    // The sign depends on the expiration info, not on unfold: with info the window
                    // loses the warning height, without it the window gains that height.
                    this.Height = this.MinHeight = this.ActualHeight + ((hasTimeExpirationInfo ==true) ? -1 : 1) * this._expirationWarningRowHeight;

                    // WholeGrid > 공통 옵션 > 클립 만료 옵션 (높이 변경)
                    RowDefinition mainRow = WholeGrid.RowDefinitions[WHOLE_GRID_ROWS.COMMON];

                    if (mainRow.Height.IsStar == false)
                    {
                        mainRow.Height = new GridLength(mainRow.Height.Value + ((hasTimeExpirationInfo == true) ? -1 : 1) * this._expirationWarningRowHeight);
                    }
                }

                // Normal pass: same state test as the other fold methods, moving the window and a
                // fixed COMMON row by unfoldHeight. E.g. folding for a clip without expiration
                // info removes the full 120.
                if (folded == unfold)
                {
                    foldTarget.Height = (unfold == true) ? new GridLength(unfoldHeight) : new GridLength(0, GridUnitType.Star);

                    this.Height = this.MinHeight = this.ActualHeight + ((unfold == true) ? 1 : -1) * unfoldHeight;

                    // WholeGrid > 공통 옵션 > 클립 만료 옵션 (높이 변경)
                    RowDefinition mainRow = WholeGrid.RowDefinitions[WHOLE_GRID_ROWS.COMMON];

                    if (mainRow.Height.IsStar == false)
                    {
                        mainRow.Height = new GridLength(mainRow.Height.Value + ((unfold == true) ? 1 : -1) * unfoldHeight);
                    }
                }
            }
        }

        /// <summary>
        /// 동영상 저장 옵션 컨트롤 초기화
        /// </summary>
        private void initializeSaveVideoElements()
        {
            // Called by flipMode each time video mode is entered. Every call builds new view
            // models, so all video options return to their defaults on each switch.
            var descriptor = Singleton<SaveVideoOptionDescriptor>.get();

            // 압축 방식
            var codecObjs = new List<DescriptionDataObject>();
            foreach (var codec in descriptor.Codec)
            {
                codecObjs.Add(new DescriptionDataObject(codec.Item1, codec.Item2));
            }
            // Defaults to the codec entry whose Value is 5; Find returns null when no such entry
            // exists.
            CompressionCbx.DataContext = new ComboBoxItemViewModel<DescriptionDataObject>(codecObjs, codecObjs.Find(obj => obj.Value == 5));
            CompressionCbx.SelectionChanged += onSelectionChanged;

            // 압축 옵션
            var codecBaseObjs = new List<DescriptionDataObject>();
            foreach (var codecBase in descriptor.CodecBase)
            {
                codecBaseObjs.Add(new DescriptionDataObject(codecBase.Item1, codecBase.Item2));
            }
            CompressionOptionCbx.DataContext = new ComboBoxItemViewModel<DescriptionDataObject>(codecBaseObjs, codecBaseObjs.Find(obj => obj.Value == 1));
            CompressionOptionCbx.SelectionChanged += onSelectionChanged;

            // 해상도
            var resolutionObjs = new List<ResolutionDataObject>();
            foreach (var resolution in descriptor.Resolution)
            {
                resolutionObjs.Add(new ResolutionDataObject(resolution.Item1, resolution.Item2));
            }
            // Defaults to the 1920x1080 entry when the descriptor lists it.
            ResolutionCbx.DataContext = new ComboBoxItemViewModel<ResolutionDataObject>(resolutionObjs,
                resolutionObjs.Find(obj => obj.Width == 1920 && obj.Height == 1080));

            // 화면 비율
            var ratioObjs = new List<DescriptionDataObject>();
            foreach (var ratio in descriptor.Ratio)
            {
                ratioObjs.Add(new DescriptionDataObject(ratio.Item1, ratio.Item2));
            }
            AspectRatioCbx.DataContext = new ComboBoxItemViewModel<DescriptionDataObject>(ratioObjs, ratioObjs.Find(obj => obj.Value == 2));

            // 비트레이트
            MinMax<int> bitrate = descriptor.Bitrate;
            // The up-down and the slider share one view model, so editing either one updates the
            // other. The range comes from the descriptor, and the value starts at 8000.
            var bitrateViewModel = new RangeWidgetViewModel(new RangeDataObject(bitrate.Min, bitrate.Max, 8000));
            BitRateUpDown.DataContext = bitrateViewModel;
            BitRateSldr.DataContext = bitrateViewModel;

            // 키 프레임 간격
            MinMax<int> keyInterval = descriptor.KeyInterval;
            // Same shared view model pattern for the key-frame interval, starting at 60, and for
            // quality below, starting at 80.
            var keyIntervalViewModel = new RangeWidgetViewModel(new RangeDataObject(keyInterval.Min, keyInterval.Max, 60));
            KeyFrameIntervalUpDown.DataContext = keyIntervalViewModel;
            KeyFrameIntervalSldr.DataContext = keyIntervalViewModel;

            // 화질
            MinMax<int> quality = descriptor.Quality;
            var qualityViewModel = new RangeWidgetViewModel(new RangeDataObject(quality.Min, quality.Max, 80));
            VideoQualityUpDown.DataContext = qualityViewModel;
            VideoQualitySldr.DataContext = qualityViewModel;

            // 최대 파일 크기
            reflectCodecSpecificFileSizeRange(((ComboBoxItemViewModel<DescriptionDataObject>)CompressionCbx.DataContext).Current.Value);

            // The up-downs get focus, paste and key filtering. Pasting is watched only while a box
            // has focus, and typed text is parsed and clamped when focus leaves.
            foreach (var upDown in new List<IntegerUpDown> { BitRateUpDown, KeyFrameIntervalUpDown, VideoQualityUpDown, MaxFileSizeUpDown })
            {
                upDown.LostFocus += onTextBoxLostFocus;
                upDown.GotFocus += onTextBoxGotFocus;
                upDown.PreviewKeyDown += onPreviewKeyDown;
            }

            // All three boxes start checked, so FileSliceChkBox starts enabled. The enable rules
            // below match how currentSaveVideoOption reads the boxes: file splitting counts only
            // when the size limit is also on.
            BlockReduceChkBox.DataContext = new CheckBoxViewModel<CheckBoxDataObject>(new CheckBoxDataObject(true));
            FileSizeLimitChkBox.DataContext = new CheckBoxViewModel<CheckBoxDataObject>(new CheckBoxDataObject(true));
            FileSliceChkBox.DataContext = new CheckBoxViewModel<CheckBoxDataObject>(new CheckBoxDataObject(true));

            FileSliceChkBox.IsEnabled = ControlHelper.isChecked(FileSizeLimitChkBox) && ControlHelper.isChecked(FileSliceChkBox);
            MaxFileSizeSldr.IsEnabled = ControlHelper.isChecked(FileSizeLimitChkBox);
            MaxFileSizeUpDown.IsEnabled = ControlHelper.isChecked(FileSizeLimitChkBox);
        }

        /// <summary>
        /// 코덱별 최대 파일 크기 범위 반영
        /// </summary>
        private void reflectCodecSpecificFileSizeRange(int codec)
        {
            // Looks up the file-size range for the codec value. A new view model replaces the old
            // one on both controls, so the maximum file size resets to its starting value of 2000
            // each time the codec changes.
            MinMax<int> range = Singleton<SaveVideoOptionDescriptor>.get().CodecFileSizes.at(codec);

            var fileSizeViewModel = new RangeWidgetViewModel(new RangeDataObject(range.Min, range.Max, 2000));
            MaxFileSizeUpDown.DataContext = fileSizeViewModel;
            MaxFileSizeSldr.DataContext = fileSizeViewModel;
        }

        /// <summary>
        /// 동영상 저장 시 선택 가능한 채널 수 제한
        /// </summary>
        private void toggleChannelTreeViewItemsLimitation(bool limit)
        {
            // DataContext is the hidden wrapper, so its children are category nodes; only the one
            // named ALL_CHANNELS is changed.
            ChannelItemViewModel root = ChannelsTV.DataContext as ChannelItemViewModel;

            if (root != null)
            {
                foreach (TreeViewItemViewModel child in root.Children)
                {
                    ChannelItemViewModel category = child as ChannelItemViewModel;

                    if (category.Name == Singleton<StringTable>.get()[STR.ALL_CHANNELS])
                    {
                        // Channels from the 65th on (index 64 and up) are disabled in video mode
                        // and re-enabled otherwise. With 80 channels, entries 64 to 79 are
                        // affected; a list of 64 or fewer is left untouched.
                        for (int i = 64; i < category.Children.Count; i++)
                        {
                            category.Children[i].IsEnabled = !limit;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// saveAsVideoCheckBox 값에 따라 그리드의 나타남/은닉 처리
        /// </summary>
        private void flipMode()
        {
            // Reads the video radio directly. The Display setters below fold or unfold rows and
            // resize the window, and each is a no-op when its row already has that state.
            bool isAsVideo = SaveAsVideoRdo.IsChecked.GetValueOrDefault();

            DisplaySaveVideoOption = isAsVideo;
            DisplayPasswordInput = !isAsVideo;
            DisplayGridDataInclude = isAsVideo;
            DisplayGridSplitClipFile = !isAsVideo;
            DisplayExpiration = !isAsVideo;

            // The idle progress text is the INITIALIZE phase message of the worker that this mode
            // will run.
            int progressTopMsgId = -1;
            if (isAsVideo == true)
            {
                // The video option controls are rebuilt on every entry into video mode.
                initializeSaveVideoElements();

                progressTopMsgId = PhaseMessage.toStringCode((VideoSaver.PHASE)VideoSaver.PHASE.INITIALIZE);
            }
            else
            {
                progressTopMsgId = PhaseMessage.toStringCode((ClipCopier.PHASE)ClipCopier.PHASE.INITIALIZE);
            }

            toggleChannelTreeViewItemsLimitation(isAsVideo);

            if(isAsVideo == true)
            {
                // In video mode audio is offered only while exactly one channel is selected; in
                // clip-copy mode the box keeps whatever state it had.
                IncludeAudioChkBox.IsEnabled = enableAudioIfValid();
            }

            ProgDurationDesc.Content = "";
            ProgStepDesc.Content = Singleton<StringTable>.get()[progressTopMsgId];
            Progress.Value = 0;
        }

        /// <summary>
        /// 진행률을 초기화
        /// </summary>
        private void resetProgress()
        {
            // Same reset as the end of flipMode, without touching the layout. The done handlers
            // call it after a successful run, so the next run starts from an empty bar.
            int progressTopMsgId = -1;

            if (SaveAsVideoRdo.IsChecked.GetValueOrDefault())
            {
                progressTopMsgId = PhaseMessage.toStringCode((VideoSaver.PHASE)VideoSaver.PHASE.INITIALIZE);
            }
            else
            {
                progressTopMsgId = PhaseMessage.toStringCode((ClipCopier.PHASE)ClipCopier.PHASE.INITIALIZE);
            }

            ProgDurationDesc.Content = "";
            ProgStepDesc.Content = Singleton<StringTable>.get()[progressTopMsgId];
            Progress.Value = 0;
        }

        /// <summary>
        /// 선택된 동영상 옵션을 반환
        /// </summary>
        /// <returns></returns>
        private SaveVideoOption currentSaveVideoOption()
        {
            // Built from the current combo selections, checkbox view models and up-down view
            // models at the moment Copy is pressed. FileSplit is true only when both the size
            // limit and slicing are checked, and IncludeAudio is forced to false unless exactly
            // one channel is selected.
            var option = new SaveVideoOption
            {
                Codec = (CompressionCbx.SelectedItem as DescriptionDataObject).Value,
                CodecBase = (CompressionOptionCbx.SelectedItem as DescriptionDataObject).Value,
                Resolution = (ResolutionCbx.SelectedItem as ResolutionDataObject).Value,
                AspectRatio = (AspectRatioCbx.SelectedItem as DescriptionDataObject).Value,

                Interpolation = (BlockReduceChkBox.DataContext as CheckBoxViewModel<CheckBoxDataObject>).Checked,

                Bitrate = (BitRateUpDown.DataContext as RangeWidgetViewModel).Current,
                KeyInterval = (KeyFrameIntervalUpDown.DataContext as RangeWidgetViewModel).Current,
                Quality = (VideoQualityUpDown.DataContext as RangeWidgetViewModel).Current,

                MaxFileSize = (MaxFileSizeUpDown.DataContext as RangeWidgetViewModel).Current,
                FileSplit = (FileSizeLimitChkBox.DataContext as CheckBoxViewModel<CheckBoxDataObject>).Checked ?
                            (FileSliceChkBox.DataContext as CheckBoxViewModel<CheckBoxDataObject>).Checked : false,
                FileLimit = (FileSizeLimitChkBox.DataContext as CheckBoxViewModel<CheckBoxDataObject>).Checked,

                IncludeAudio = (enableAudioIfValid() == true) ? this.IncludeAudio : false,
            };

            return option;
        }

        /// <summary>
        /// 카메라 트리뷰에서 정확히 하나의 채널이 선택되었는지 여부
        /// </summary>
        private bool enableAudioIfValid()
        {
            // Counts the checked channels under the ALL_CHANNELS node and stops at 2, since only
            // 'exactly one' matters; if the node itself is checked, every child counts. E.g. 3
            // channels with the node unchecked and one child checked give 1, so true; the node
            // checked with 3 children gives 3, so false; the node checked with a single child
            // gives true.
            bool isValidIfCheck = false;

            if (_treeViewModel != null)
            {
                foreach (ChannelItemViewModel viewModel in _treeViewModel.Children)
                {
                    if (viewModel.Name == Singleton<StringTable>.get()[STR.ALL_CHANNELS])
                    {
                        int count = 0;
                        if (viewModel.IsChecked == false)
                        {
                            foreach (ChannelItemViewModel subViewModel in viewModel.Children)
                            {
                                if (subViewModel.IsChecked)
                                {
                                    count++;

                                    if (count > 1)
                                        break;
                                }
                            }
                        }
                        else
                        {
                            count = viewModel.Children.Count;
                        }

                        isValidIfCheck = (count == 1);
                    }
                }
            }

            return isValidIfCheck;
        }
        #region handlers

        /// <summary>
        /// 뷰윈도우 로딩시 이벤트 핸들러
        /// GridChannelsTV 초기화 및 하위 카메라 선택 제어를 위해
        /// </summary>
        private void onLoaded(object sender, RoutedEventArgs e)
        {
            // 강제 취소버튼 비활성화
            CancelBtn.IsEnabled = false;
            // Cancel stays hidden and disabled until a run starts; enableClipCopyControls and
            // enableSaveAsVideoControls show it while work runs.
            CancelBtn.Visibility = Visibility.Hidden;

            // Starts with the ALL_CHANNELS node checked, so every channel is selected at first.
            _rootViewModel.IsChecked = true;

            // The MIVENIX build never opens in video mode, even when the caller asked for it. This is
            // forced here, before the radio buttons are set, so that the layout below follows the
            // corrected value.
            if (_saveAsVideo && Singleton<VersionInfo>.get().IsMIVENIX)
            {
                _saveAsVideo = false;
            }

            ClipCopyRdo.IsChecked = !_saveAsVideo;
            SaveAsVideoRdo.IsChecked = _saveAsVideo;

            // Opened in video mode, the radio's handler sees no change of mode, so the video panel
            // is set up here as the handler sets it up when the user picks the video radio.
            if (_saveAsVideo == true)
            {
                this.Dispatcher.BeginInvoke(new Action(() => flipMode()));
            }

            // The file-name row appears only when there is a fixed target folder. Without one, the
            // start methods ask for a path through a save dialog instead.
            DisplayFilePath = _useFixedPathForClipCopy;
            // Layout for clip-copy mode, as flipMode would set it. In video mode the deferred
            // flipMode runs after these lines, and any of its sets that match the current state
            // are no-ops.
            DisplayGridDataInclude = _saveAsVideo;
            DisplayGridSplitClipFile = !_saveAsVideo;
            DisplayExpiration = !_saveAsVideo;

            // With expiration info, the date text shows the expiring time in the language's
            // format, or the current time if the stored time is invalid, and the caution is blank.
            // The initial fold pass then drops the warning sub-row.
            if ((_clip?.hasTimeExpirationInfo() ?? false) == true)
            {
                Time expiringTime = _clip.TimeExpirationInfo.ExpiringTime;
                if (expiringTime.Valid == false)
                {
                    expiringTime = (Time)DateTime.Now;
                }
                var currentFormat = (Singleton<StringTable>.get().LanguageID == LANGUAGE_SET.KOREAN) ?
                    Time.KR_DATE_FORMAT : Time.DATE_FORMAT;

                this.ExpirationtDateTextBox.Text = ((DateTime)expiringTime).ToString(currentFormat);
                this.ExpirationtDateCautionLabel.Content = "";

                foldGridExpiration(unfold: true, initial:true);
            }
            else
            {
                // Without expiration info, the date text and the caution come from string-table
                // entries 350 and 349.
                this.ExpirationtDateTextBox.Text = Singleton<StringTable>.get()[350];
                this.ExpirationtDateCautionLabel.Content = Singleton<StringTable>.get()[349];
            }

            // The expiration date is display-only.
            this.ExpirationtDateTextBox.setEnabled(false);

            // Both range checkboxes start checked, which disables the pickers. A start then takes
            // the range from _scope in clip copy, or a default Time in video mode, until the user
            // clears a box.
            this.BeginChk.IsChecked = true;
            this.BeginDTP.IsEnabled = !(this.BeginChk.IsChecked.GetValueOrDefault());

            this.EndChk.IsChecked = true;
            this.EndDTP.IsEnabled = !(this.EndChk.IsChecked.GetValueOrDefault());

            // Resizing is locked because the fold methods manage the height, setting Height and
            // MinHeight themselves.
            ResizeMode = ResizeMode.NoResize;

            // The date-picker handlers are attached here rather than in eventHandlerRegister.
            BeginDTP.Spinned += onSpin;
            EndDTP.Spinned += onSpin;
            BeginDTP.GotFocus += onDTPGotFocus;
            EndDTP.GotFocus += onDTPGotFocus;
            BeginDTP.LostFocus += onDTPLostFocus;
            EndDTP.LostFocus += onDTPLostFocus;

            // 시작점 끝점 선택
            Scope resultScope = _scope;
            // Resolves the starting range. An invalid _scope falls back to a copy of the clip's
            // scope; the context then maps the begin and end times to a scope for the target
            // cameras, and an invalid result leaves _scope empty.
            var context = _context;
            if ((resultScope != null) && (context != null))
            {
                if (resultScope.valid() == false)
                {
                    if (_clip?.Scope.valid() == true)
                    {
                        resultScope = _clip.Scope.clone();
                    }
                }

                Time begin = resultScope.Begin.Time;
                Time end = resultScope.End.Time;

                resultScope = context.timeRangeToScope(_targetCameras, begin, end);

                _scope = (resultScope.valid() == true) ? resultScope : new Scope();
            }
            // The pickers show the resolved range, or the current time when nothing valid was
            // found; they stay disabled until a checkbox is cleared.
            BeginDTP.Value = (resultScope.valid()) ? (DateTime)resultScope.Begin.Time : DateTime.Now;
            EndDTP.Value = (resultScope.valid()) ? (DateTime)resultScope.End.Time : DateTime.Now;

            // Sets the audio box from the initial tree selection.
            IncludeAudioChkBox.IsEnabled = enableAudioIfValid();

            if (Singleton<VersionInfo>.get().IsMIVENIX || Singleton<VersionInfo>.get().IsBType)
            {
                // For these builds, Tab goes from the file-name box straight to Copy: the box
                // takes Copy's index and Copy moves one after it. E.g. Copy at 10 gives the box 10
                // and Copy 11.
                TargetFileTextBox.TabIndex = CopyBtn.TabIndex;
                CopyBtn.TabIndex = TargetFileTextBox.TabIndex + 1;
            }

            // Chained assignment: the VersionInfo value is written to the view model and then to
            // Preference, so both agree.
            Singleton<Preference>.get().PasswordToggleAlwaysVisible = 
            PasswordVM.AlwaysShowToggleButton = Singleton<VersionInfo>.get().PasswordToggleAlwaysVisible;

            Singleton<Preference>.get().UsePasswordVisibility = 
            PasswordVM.IsToggleEnabled = Singleton<VersionInfo>.get().UsePasswordVisibility;

            // PasswordVM creates the view model on first use.
            GridPassword.DataContext = PasswordVM;
        }


        /// <summary>
        /// 창 닫기
        /// force가 true이면 진행 중인 작업을 강제로 취소하고 닫음
        /// </summary>
        public void close(bool force = false)
        {
            // Recorded for onClosing, which reads it once and resets it.
            _forceClose = force;

            // Background / 4. Loaded / 3. Render / 2. DataBind / 1. Normal / 0.Send / -2. Inactive
            this.Dispatcher.Invoke(DispatcherPriority.Send, new Action(
                () =>
                    Close()
                ));
        }

        /// <summary>
        /// Pauses whichever worker is active and reports whether the export is now paused. With
        /// nothing exporting, it returns true at once. During a clip copy, the metadata writer is
        /// paused if it is running, otherwise the copier; a running video saver is paused too, and
        /// its state decides the return value.
        /// </summary>
        public bool pause()
        {
            bool paused = false;

            // The assignment inside the condition sets the starting result: true when no export is
            // in progress.
            if ((paused = !this.ExportInProgress) == false)
            {
                if (this.ClipCopyInProgress == true)
                {
                    if (this.MetaDataWriterInProgress == true)
                    {
                        pauseMetaDataWriter();
                        paused = _metaDataWriter.Paused;
                    }
                    else
                    {
                        pauseClipCopy();
                        paused = _clipCopier.Paused;
                    }
                }

                if (this.SaveAsVideoInProgress == true)
                {
                    pauseSaveAsVideo();
                    paused = _saver.Paused;
                }
            }

            return paused;
        }

        /// <summary>
        /// Resumes at most one worker, checked in the order metadata writer, clip copier, video
        /// saver, and returns true. With nothing paused it returns true without doing anything.
        /// With sync, the dispatcher is pumped until that worker reports it is no longer paused.
        /// </summary>
        public bool resume(bool sync = false)
        {
            bool resumed = false;

            if ((resumed = !this.ExportPaused) == false)
            {
                if (this.MetaDataWriterPaused == true)
                {
                    resumeMetaDataWriter();

                    if (sync == true)
                    {
                        DispatcherPump.doEvents(
                            () => (_metaDataWriter.Paused == false)
                            );
                    }

                    resumed = true;
                }
                else if (this.ClipCopyPaused == true)
                {
                    resumeClipCopy();

                    if (sync == true)
                    {
                        DispatcherPump.doEvents(
                            () => (_clipCopier.Paused == false)
                            );
                    }

                    resumed = true;
                }
                else if (this.SaveAsVideoPaused == true)
                {
                    resumeSaveAsVideo();

                    if (sync == true)
                    {
                        DispatcherPump.doEvents(
                            () => (_saver.Paused == false)
                            );
                    }

                    resumed = true;
                }
            }

            return resumed;
        }
        /// <summary>
        /// 클립복사 윈도우 닫히기 전 이벤트 핸들러
        /// 강제 종료 시 진행 중인 작업을 취소하고,
        /// 일반 종료 시 작업 중(닫기 버튼 비활성)이면 닫지 않고 경고를 표시
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A forced close through close(true) cancels running work without a prompt and lets
            // the window close. A normal close is refused while a run has disabled the Close
            // button, and an alert with string 129 (clip copy) or 201 (video) is shown.
            bool force = _forceClose;

            if (force == true)
            {
                if (ClipCopyInProgress == true)
                {
                    cancelClipCopy(force);
                }

                if (SaveAsVideoInProgress == true)
                {
                    cancelSaveAsVideo(force);
                }
            }
            else
            {
                e.Cancel = (CloseBtn.enabled() == false);

                if (e.Cancel == true)
                {
                    int msgId = (_saveAsVideo == false) ? 129 : 201;
                    showAlertDialog(msgId).ShowDialog();
                }
            }

            // Cleared so that the next close attempt is normal unless close(true) is called again.
            _forceClose = false;
        }

        /// <summary>
        /// 클립복사 윈도우 KeyDown 이벤트 핸들러
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            bool isKeyEventTarget = false;

            // Enter is acted on only for the key sources tested here; other keys and sources are
            // ignored.
            if (e.Source is PasswordToggleBox)
            {
                isKeyEventTarget = true;
            }
            else if ((_useFixedPathForClipCopy == true) && (sender is TextBox))
            {
                isKeyEventTarget = true;
            }

            if (isKeyEventTarget == true)
            {
                if (e.Key == System.Windows.Input.Key.Return)
                {
                    if (CopyBtn.IsEnabled == true)
                    {
                        // In clip-copy mode, Enter needs a non-empty password before calling
                        // startClipCopy, which still runs the full validation. In video mode,
                        // Enter starts the save directly.
                        if (_saveAsVideo == false)
                        {
                            if (string.IsNullOrEmpty(PwdBox.Password) == false)
                            {
                                startClipCopy();
                            }
                        }
                        else
                        {
                            startSaveAsVideo();
                        }
                    }
                }
            }
        }

        private void onCopyButtonClicked(object sender, RoutedEventArgs e)
        {
            if (_saveAsVideo == false)
            {
                startClipCopy();
            }
            else
            {
                startSaveAsVideo();
            }
        }

        /// <summary>
        /// 복사 작업 취소
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onCancelButtonClicked(object sender, RoutedEventArgs e)
        {
            if (_saveAsVideo == false)
            {
                cancelClipCopy();
            }
            else
            {
                // The button is disabled during cancelSaveAsVideo, which pumps the dispatcher and
                // shows dialogs, so a second click cannot start another cancel while the first is
                // pending.
                CancelBtn.IsEnabled = false;
                cancelSaveAsVideo();
                CancelBtn.IsEnabled = true;
            }
        }

        /// <summary>
        /// 창 닫기 버튼 클릭 이벤트 핸들러
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onCloseButtonClicked(object sender, RoutedEventArgs e)
        {
            close();
        }

        private void onRuleButtonClicked(object sender, RoutedEventArgs e)
        {
            new MessageBox(this, Singleton<StringTable>.get()[STR.ERROR_PASSWORD_RULE_1_0_TTA_DESC]);
        }

        /// <summary>
        /// 체크 상태 변경 이벤트 핸들러
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onCheckStatusChanged(object sender, RoutedEventArgs e)
        {
            // A checked box means that edge of the range comes from the stored scope, so its
            // picker is disabled. Clearing the box lets the user type that edge, and the start
            // methods then read the picker because it is enabled.
            CheckBox currentCheckBox = sender as CheckBox;

            if (currentCheckBox != null)
            {
                if (currentCheckBox == BeginChk)
                {
                    BeginDTP.IsEnabled = !currentCheckBox.IsChecked.GetValueOrDefault();
                }
                else if (currentCheckBox == EndChk)
                {
                    EndDTP.IsEnabled = !currentCheckBox.IsChecked.GetValueOrDefault();
                }
            }
        }

        private void onCheckChanged(object sender, RoutedEventArgs e)
        {
            RadioButton radio = sender as RadioButton;

            if (radio != null)
            {
                if (ControlHelper.isChecked(radio) == true)
                {
                    // Acts only when the newly checked radio disagrees with the current mode, so
                    // checking the current mode again does nothing. flipMode is posted for later,
                    // while _saveAsVideo is updated at once, so the flag already holds the new
                    // mode when flipMode runs.
                    if ((radio == ClipCopyRdo) && (_saveAsVideo == true) ||
                        (radio == SaveAsVideoRdo) && (_saveAsVideo == false))
                    {
                        using (this.guardDispatcher())
                        {
                            this.Dispatcher.BeginInvoke(new Action(() => flipMode()));
                        }

                        _saveAsVideo = ControlHelper.isChecked(SaveAsVideoRdo);
                    }
                }
            }
        }

        private void onTreeViewItemCheckChanged(object sender, RoutedEventArgs e)
        {
            Profile.printGeneral(-1, "TreeViewItem - CheckChanged");

            #region  동영상 저장 시 선택 채널 수 제한
            // In video mode on a 32-bit process, the number of checked channels is capped at
            // root.LimitCheckedChildrenCount.
            if (_saveAsVideo == true)
            {
                if (Singleton<Environment_>.get().ProcessPlatform == PROCESS_PLATFORM.X86)
                {
                    var root = _rootViewModel;

                    if (root != null)
                    {
                        int limit = root.LimitCheckedChildrenCount;

                        if (root.UseLimitCheckedChildrenCount == true)
                        {
                            if (limit > -1)
                            {
                                // LimitCheckedChildrenCount개까지만 사용 가능; MAX => check count 초과시 미선택 카메라는 비활성
                                if (root.Children.Count > limit)
                                {
                                    // E.g. limit 4 with 10 channels: 3 checked leaves remains at
                                    // 1, and unchecked channels stay enabled; 4 checked leaves 0,
                                    // and every unchecked channel is disabled. Checked channels
                                    // keep their state, so they can still be cleared.
                                    int checkedCount = root.CheckedChildrenCount;
                                    int remains = limit - checkedCount;

                                    foreach (var child in root.Children)
                                    {
                                        child.IsEnabled = (child.IsChecked == false) ? remains > 0 : child.IsEnabled;
                                    }
                                }
                                else //  check count 이하시 다 활성
                                {
                                    // When there are no more channels than the limit, every
                                    // channel is re-enabled.
                                    foreach (var child in root.Children)
                                    {
                                        child.IsEnabled = (child.IsEnabled == false) ? true : child.IsEnabled;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            // Runs in both modes after any change to the tree's checks, keeping the audio box in
            // step with the 'exactly one channel' rule.
            IncludeAudioChkBox.IsEnabled = enableAudioIfValid();
        }

        private void onSelectionChanged(object s, SelectionChangedEventArgs e)
        {
            if (s == CompressionCbx)
            {
                // A codec change first refreshes the file-size range for that codec. Codec value 8
                // disables the compression-option combo and forces it to 1; setting SelectedValue
                // raises this handler again for that combo, which then applies the option-1 rule
                // below. Codec value 7 disables the key-frame interval controls.
                var dataCodec = (CompressionCbx.SelectedItem as DescriptionDataObject);
                if (dataCodec != null)
                {
                    int codec = dataCodec.Value;

                    reflectCodecSpecificFileSizeRange(codec);

                    bool isCodecOptionEnabled = (codec != 8);

                    CompressionOptionCbx.IsEnabled = isCodecOptionEnabled;

                    if (isCodecOptionEnabled == false)
                    {
                        CompressionOptionCbx.SelectedValue = 1;
                    }

                    bool isKeyFrameIntervalEnabled = (codec != 7);

                    KeyFrameIntervalSldr.IsEnabled = isKeyFrameIntervalEnabled;
                    KeyFrameIntervalUpDown.IsEnabled = isKeyFrameIntervalEnabled;
                }
            }
            else if (s == CompressionOptionCbx)
            {
                var dataCodecBase = (CompressionOptionCbx.SelectedItem as DescriptionDataObject);
                if (dataCodecBase != null)
                {
                    // Option value 1 enables the bitrate controls and disables quality; any other
                    // value does the reverse, so only one of the two can be edited.
                    bool isBitrateType = (dataCodecBase.Value == 1);

                    // 방식에 따라 다음 중 하나만 선택 가능
                    BitRateSldr.IsEnabled = isBitrateType;
                    BitRateUpDown.IsEnabled = isBitrateType;
                    VideoQualitySldr.IsEnabled = !isBitrateType;
                    VideoQualityUpDown.IsEnabled = !isBitrateType;
                }
            }
        }

        /// <summary>
        /// UpDown 입력값이 변경될 때 
        /// </summary>
        private void onTextBoxLostFocus(object s, RoutedEventArgs e)
        {
            // Xceed's IntegerUpDown hosts its text in a template part named PART_TextBox, and only
            // that inner box is handled.
            TextBox target = e.OriginalSource as TextBox;
            if ((target != null) && (target.Name == "PART_TextBox"))
            {
                Profile.printGeneral(-1, "TextBox Lost Focus, Text : {0}", target.Text);

                // The paste handler added on GotFocus is removed here, so handlers do not pile up
                // across focus changes.
                DataObject.RemovePastingHandler(target, onTextBoxPaste);

                var upDown = s as IntegerUpDown;
                if (upDown != null)
                {
                    var value = upDown.DataContext as RangeWidgetViewModel;
                    MinMax<int> minMax = new MinMax<int>(value.Min, value.Max);

                    if (minMax.Valid == true)
                    {
                        int newValue = 0;

                        // Text that cannot be parsed, including empty or overflowing text, becomes
                        // Min, and the finally block then clamps the value. E.g. with a range of
                        // 100 to 20000: 'abc' gives 100, '50000' gives 20000, and '350' stays 350.
                        try
                        {
                            newValue = Int32.Parse(target.Text);
                        }
                        catch (Exception)
                        {
                            newValue = minMax.Min;
                        }
                        finally
                        {
                            newValue = MinMax.clamp(newValue, minMax.Min, minMax.Max);
                        }

                        upDown.Value = newValue;
                    }
                }
            }
        }

        private void onTextBoxGotFocus(object s, RoutedEventArgs e)
        {
            TextBox target = e.OriginalSource as TextBox;
            if ((target != null) && (target.Name == "PART_TextBox"))
            {
                Profile.printGeneral(-1, "TextBox Got Focus");

                DataObject.AddPastingHandler(target, onTextBoxPaste);
            }
        }

        private void onTextBoxPaste(object s, DataObjectPastingEventArgs e)
        {
            TextBox target = e.OriginalSource as TextBox;
            if ((target != null) && (target.Name == "PART_TextBox"))
            {
                Profile.printGeneral(-1, "TextBox on Paste");

                DataObject dob = e.DataObject as DataObject;
                if (dob != null)
                {
                    var value = dob.GetText();

                    // Empty or whitespace-only pastes are rejected. Other text is allowed through;
                    // the parse below only logs failures other than overflow, and the clamp on
                    // lost focus corrects the value.
                    if (value.isNullOrEmpty() || value.isNullOrWhiteSpace())
                    {
                        e.CancelCommand();
                        return;
                    }

                    try
                    {
                        Int32.Parse(value);
                    }
                    catch (OverflowException)
                    {
                    }
                    catch (Exception ex)
                    {
                        Profile.printGeneral(-1, ex.Message);
                    }
                }
            }
        }

        private void onPreviewKeyDown(object s, System.Windows.Input.KeyEventArgs e)
        {
            TextBox target = e.OriginalSource as TextBox;
            if ((target != null) && (target.Name == "PART_TextBox"))
            {
                // Uses the real key behind an IME event for the log line. Then it swallows every
                // IME-processed key and Space, so composed input and spaces never reach the
                // numeric box.
                var key = (e.Key == System.Windows.Input.Key.ImeProcessed) ? e.ImeProcessedKey : e.Key;

                Profile.printGeneral(-1, "TextBox on preview key down - Key:{0}", key.ToString());

                e.Handled = ((e.Key == System.Windows.Input.Key.ImeProcessed) || (e.Key == System.Windows.Input.Key.Space));
            }
        }

        /// <summary>
        /// Greys the foreground when the combo is disabled. FindResource throws if the brush key is
        /// not defined in the reachable resources.
        /// </summary>
        private void onCbxIsEnabledChanged(object s, DependencyPropertyChangedEventArgs e)
        {
            ComboBox cbx = s as ComboBox;
            if (cbx != null)
            {
                var key = (cbx.IsEnabled == true) ? "BlackBrush" : "DarkGrayBrush";
                cbx.Foreground = FindResource(key) as System.Windows.Media.SolidColorBrush;
            }
        }

        /// <summary>
        /// Same as the combo handler, but uses SilverBrush for disabled up-downs.
        /// </summary>
        private void onUpDownIsEnabledChanged(object s, DependencyPropertyChangedEventArgs e)
        {
            IntegerUpDown iud = s as IntegerUpDown;
            if (iud != null)
            {
                var key = (iud.IsEnabled == true) ? "BlackBrush" : "SilverBrush";
                iud.Foreground = FindResource(key) as System.Windows.Media.SolidColorBrush;
            }
        }

        private void onSpin(object sender, SpinEventArgs e)
        {
            DateTimePicker target = sender as DateTimePicker;

            if ((target == BeginDTP) || (target == EndDTP))
            {
                // If the caret is on no date-time part, the first spin moves it to the year with a
                // step of 0, so the value does not change; spins on a real part step by 1.
                if (target.CurrentDateTimePart == DateTimePart.Other)
                {
                    target.CurrentDateTimePart = DateTimePart.Year;
                    target.Step = 0;
                }
                else
                {
                    target.Step = 1;
                }
            }
        }

        private void onDTPGotFocus(object sender, RoutedEventArgs e)
        {
            DateTimePicker targetDTP = sender as DateTimePicker;

            if ((targetDTP == BeginDTP) || (targetDTP == EndDTP))
            {
                // Focus can land on the inner text box or on a calendar day button. For the text
                // box, cut, paste, drag-drop and most keys are blocked while it has focus; for a
                // day button, the picked date is committed and focus returns to the picker.
                TextBox target = e.OriginalSource as TextBox;
                System.Windows.Controls.Primitives.CalendarDayButton calendar = e.OriginalSource as System.Windows.Controls.Primitives.CalendarDayButton;

                if (target != null)
                {
                    if (target.Name == "PART_TextBox")
                    {
                        //Limit Cut & Paste
                        System.Windows.Input.CommandManager.AddPreviewCanExecuteHandler(target, onDTPPreviewCanExecute);

                        //Limit Drag Drop
                        DataObject.AddCopyingHandler(target, onDTPTextBoxDragDropCopy);
                        DataObject.AddPastingHandler(target, onDTPTextBoxDragDropPaste);

                        //Limit Key Input
                        target.PreviewKeyDown += onDTPTextBoxPreviewKeyDown;
                    }
                }
                else if (calendar != null)
                {
                    targetDTP.CommitInput();
                    targetDTP.Focus();
                }
            }
        }

        private void onDTPLostFocus(object sender, RoutedEventArgs e)
        {
            DateTimePicker targetDTP = sender as DateTimePicker;

            if ((targetDTP == BeginDTP) || (targetDTP == EndDTP))
            {
                // Detaches the handlers that onDTPGotFocus attached to the inner text box.
                TextBox target = e.OriginalSource as TextBox;

                if (target != null)
                {
                    //Limit Cut & Paste
                    System.Windows.Input.CommandManager.RemovePreviewCanExecuteHandler(target, onDTPPreviewCanExecute);

                    //Limit Drag Drop
                    DataObject.RemoveCopyingHandler(target, onDTPTextBoxDragDropCopy);
                    DataObject.RemovePastingHandler(target, onDTPTextBoxDragDropPaste);

                    //Limit Key Input
                    target.PreviewKeyDown -= onDTPTextBoxPreviewKeyDown;
                }
            }
        }

        private void onDTPPreviewCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Marking the event handled leaves CanExecute false, so Cut and Paste are disabled for
            // menus and shortcuts while Copy stays available.
            if (e.Command == System.Windows.Input.ApplicationCommands.Cut ||
                e.Command == System.Windows.Input.ApplicationCommands.Paste)
            {
                //Cut & Paste는 Input Validation이 보장되지 않으므로 차단
                e.Handled = true;
            }
        }

        private void onDTPTextBoxDragDropCopy(object sender, DataObjectCopyingEventArgs e)
        {
            // Only drag-drop transfers are cancelled. Keyboard copy is allowed, and keyboard paste
            // is already disabled by the CanExecute handler.
            if (e.IsDragDrop)
            {
                e.CancelCommand();
            }
        }

        private void onDTPTextBoxDragDropPaste(object sender, DataObjectPastingEventArgs e)
        {
            if (e.IsDragDrop)
            {
                e.CancelCommand();
            }
        }

        private void onDTPTextBoxPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Whitelist: keys accepted by isDecimal, the listed navigation keys and Ctrl pass, and
            // C passes only while a Ctrl key is down, giving Ctrl+C. Everything else is swallowed,
            // including letters, Backspace and Delete, so the value changes only by typing digits
            // or spinning.
            bool handled = true;

            var key = e.Key;

            var normalKeys = new List<System.Windows.Input.Key>
            {
                System.Windows.Input.Key.Return,
                System.Windows.Input.Key.Escape,
                System.Windows.Input.Key.Left,
                System.Windows.Input.Key.Right,
                System.Windows.Input.Key.Up,
                System.Windows.Input.Key.Down,
                System.Windows.Input.Key.Home,
                System.Windows.Input.Key.End,
                System.Windows.Input.Key.Tab,
                System.Windows.Input.Key.LeftCtrl,
                System.Windows.Input.Key.RightCtrl
            };

            if (key.isDecimal())
            {
                handled = false;
            }
            else if (normalKeys.Contains(key))
            {
                handled = false;
            }
            else if (key == System.Windows.Input.Key.C)
            {
                var controlKeys = new List<System.Windows.Input.Key>
                    {
                        System.Windows.Input.Key.LeftCtrl,
                        System.Windows.Input.Key.RightCtrl,
                    };

                if (controlKeys.Any(k => System.Windows.Input.Keyboard.IsKeyDown(k)) == true)
                {
                    handled = false;
                }
            }

            e.Handled = handled;
        }
        #endregion

        #region reused functions

        /// <summary>
        /// 지정한 파일이 선택된 상태로 탐색기를 연다.
        /// </summary>
        public void openExplorer(string path)
        {
            // Starts explorer with '/select, "path"', which opens the containing folder with the
            // file highlighted. The path is quoted so that spaces survive.
            System.Diagnostics.ProcessStartInfo strCommand = new System.Diagnostics.ProcessStartInfo();
            strCommand.UseShellExecute = true;
            strCommand.FileName = "explorer";
            strCommand.Arguments = "/select, \"" + path + "\"";

            System.Diagnostics.Process.Start(strCommand);
        }

        /// <summary>
        /// 표시용 경로 생성
        /// 경로가 길면 뒷 부분을 자르도록 수정.
        /// </summary>
        private string makeDispPath(string path, int allowedLength)
        {
            // Shortens a path for display in a dialog. Traced with allowedLength 22:
            // 'D:\exports\daily\clip0001.exe' (29 chars) becomes 'D:\...\clip0001.exe' (19 chars).
            // A file name over 22 chars is cut to the first 15 characters of its stem plus '...'
            // and the extension, which for '.exe' is exactly 22.
            string dispPath = path;
            // The extension is the text after the last dot; it is used to rebuild a truncated file
            // name.
            string exeExt = path.Substring(path.LastIndexOf('.') + 1);

            if (dispPath.IndexOf('_') != -1)
            {
                // Underscores are doubled so that a label treating a single underscore as an
                // access-key marker still shows them; in WPF access text, two underscores show one
                // literal underscore.
                dispPath = dispPath.Replace("_", "__");
            }

            string threedot = "...";
            if (dispPath.Length > allowedLength)
            {
                // Drive prefix up to and including ':\', and the name after the last backslash.
                string diskName = dispPath.Substring(0, dispPath.IndexOf(":\\") + 2);
                string fileName = dispPath.Substring(dispPath.LastIndexOf("\\") + 1);

                // A file directly in the drive root has no folders to elide, so only the whole
                // path or the file name can be shown.
                if (diskName + fileName == path)
                {
                    if (path.Length <= allowedLength)
                    {
                        dispPath = path;
                    }
                    else if (fileName.Length <= allowedLength)
                    {
                        dispPath = fileName;
                    }
                    else
                    {
                        dispPath = fileName.Substring(0, fileName.LastIndexOf("." + exeExt)).Substring(0, 15) + threedot + "." + exeExt;
                    }
                }

                else if ((diskName + threedot + "\\" + fileName).Length <= allowedLength)
                {
                    dispPath = diskName + threedot + "\\" + fileName;
                }
                else if (fileName.Length <= allowedLength)
                {
                    dispPath = fileName;
                }
                else
                {
                    dispPath = fileName.Substring(0, fileName.LastIndexOf("." + exeExt)).Substring(0, 15) + threedot + "." + exeExt;
                }
            }

            return dispPath;
        }

        private Scope selectScope(List<Scope> scopes)
        {
            // Workers call this from their own thread. Invoke with Send priority runs the chooser
            // on the UI thread and blocks the caller until it returns; the result is null when the
            // user closes the chooser without confirming.
            return this.Dispatcher.Invoke(DispatcherPriority.Send, new Func<List<Scope>, Scope>(selectScopeImpl), scopes) as Scope;
        }
        private Scope selectScopeImpl(List<Scope> scopes)
        {
            Scope scope = null;

            ScopeSelectionWindow chooser = new ScopeSelectionWindow(this, scopes);
            if (chooser.ShowDialog().value() == true)
            {
                scope = chooser.SelectedScope;
            }

            return scope;
        }
        #endregion

        #region properties

        /// <summary>
        /// The setters here and in TargetCameras and Scope store a clone and turn null into an
        /// empty object, so callers never share or null out the window's copy.
        /// </summary>
        public ChannelSet Cameras
        {
            get
            {
                return _cameras;
            }

            set
            {
                _cameras = (value != null) ? value.clone() as ChannelSet : new ChannelSet();
            }
        }

        public ChannelSet TargetCameras
        {
            get
            {
                return _targetCameras;
            }

            set
            {
                _targetCameras = (value != null) ? value.clone() as ChannelSet : new ChannelSet();
            }
        }

        /// <summary>
        /// Scope
        /// 대상 범위 프로퍼티
        /// </summary>
        public Scope Scope
        {
            get
            {
                return _scope;
            }

            set
            {
                _scope = (value != null) ? value.clone() as Scope : new Scope();
            }
        }

        /// <summary>
        /// bool
        /// IncludeAudio 프로퍼티
        /// </summary>
        public bool IncludeAudio
        {
            get
            {
                // False until the audio view model exists, which is before the constructor reaches
                // initializeAudioInclusionCheckBox.
                return (_incAudioViewModel != null) ? _incAudioViewModel.Checked : false;
            }
            set
            {
                if (_incAudioViewModel != null)
                {
                    _incAudioViewModel.Checked = value;
                }
            }
        }

        public bool DisplayPasswordInput
        {
            get
            {
                // Shown means the row is not star-sized. The setter hands off to the fold method,
                // which ignores a request that matches the current state.
                return !MainGrid.RowDefinitions[MAIN_GRID_ROWS.PASSWORD].Height.IsStar;
            }
            set
            {
                foldPasswordInput(value);
            }
        }

        public bool DisplaySaveVideoOption
        {
            get
            {
                return !WholeGrid.RowDefinitions[WHOLE_GRID_ROWS.SAVE_VIDEO].Height.IsStar;
            }
            set
            {
                foldSaveAsVideo(value);
            }
        }

        public bool DisplayFilePath
        {
            get
            {
                return !MainGrid.RowDefinitions[MAIN_GRID_ROWS.TARGET_FILE].Height.IsStar;
            }
            set
            {
                foldGridFilePath(value);
            }
        }

        public bool DisplayGridDataInclude
        {
            get
            {
                return !MainGrid.RowDefinitions[MAIN_GRID_ROWS.DATA_INCLUSION].Height.IsStar;
            }
            set
            {
                foldGridDataInclude(value);
            }
        }

        public bool DisplayGridSplitClipFile
        {
            get
            {
                return !MainGrid.RowDefinitions[MAIN_GRID_ROWS.SPLIT_CLIP_FILE].Height.IsStar;
            }
            set
            {
                foldGridSplitClipFile(value);
            }
        }

        public bool DisplayExpiration
        {
            get
            {
                return !MainGrid.RowDefinitions[MAIN_GRID_ROWS.EXPIRATION].Height.IsStar;
            }
            set
            {
                // false always folds. true unfolds for OEM 9001 whatever the clip, and otherwise
                // only when the clip has time-expiration info, so a clip without it is folded even
                // when showing is requested.
                bool foldByExpirationFlag = (value == false) ? false : ((Int32)(Singleton<VersionInfo>.get().Oem) == 9001) ? true : _clip?.hasTimeExpirationInfo() ?? false;
                foldGridExpiration(foldByExpirationFlag);
            }
        }

        /// <summary>
        /// These helpers only build dialogs; each caller decides when to call ShowDialog.
        /// </summary>
        private MessageWindow showDialogImpl(int usage, int strId, int hdrStrId = -1, int titleId = -1)
        {
            return new MessageWindow(this, strId, hdrStrId, titleId, usage);
        }

        private MessageWindow showAlertDialog(int strId, int hdrStrId = -1, int titleId = -1)
        {
            return new MessageWindow(this, strId, hdrStrId, titleId, MessageWindow.DIALOG_USAGE.ALERT);
        }

        private MessageWindow showInquiryDialog(int strId, int hdrStrId = -1, int titleId = -1)
        {
            return new MessageWindow(this, strId, hdrStrId, titleId, MessageWindow.DIALOG_USAGE.INQUIRY);
        }

        private MessageWindow showNotificationDialog(int strId, int hdrStrId = -1, int titleId = -1)
        {
            return new MessageWindow(this, strId, hdrStrId, titleId, MessageWindow.DIALOG_USAGE.NOTIFICATION);
        }

        private MessageWindow showHeaderOnlyNotificationDialog(string hdr = "", int titleId = -1)
        {
            return new MessageWindow(this, hdr, (string)null, Singleton<StringTable>.get()[titleId], MessageWindow.DIALOG_USAGE.NOTIFICATION);
        }

        private MessageWindow showCompletionDialog(string path, int hdrStrId = -1, int titleId = -1)
        {
            // Shows the path cut to 22 characters, with the full path as the tooltip; clicking the
            // message opens Explorer on the file.
            MessageWindow dlg = new MessageWindow(this, makeDispPath(path, 22),
                MessageWindow.DIALOG_USAGE.NOTIFICATION, Singleton<StringTable>.get()[hdrStrId])
            {
                OnClickHandler = new System.Windows.Input.MouseButtonEventHandler((s, e) => openExplorer(path))
            };

            dlg.Loaded += (s, e) =>
            {
                // The completion dialog is placed at the parent's bottom-right corner when the
                // parent is visible. Otherwise it keeps its default position.
                var target = (_parent != null && _parent.IsVisible == true) ? _parent : null;

                using (dlg.guardDispatcher())
                {
                    if (target != null)
                    {
                        // Puts the dialog's bottom-right corner on the parent's bottom-right
                        // corner: a parent corner at (1600, 900) and a 300 by 120 dialog give Left
                        // 1300 and Top 780. The size comes from ActualWidth and ActualHeight,
                        // which is why this runs on Loaded.
                        var point = target.PointToScreen(new System.Windows.Point(target.ActualWidth, target.ActualHeight));

                        dlg.Left = point.X - dlg.ActualWidth;
                        dlg.Top = point.Y - dlg.ActualHeight;
                    }

                    dlg.MessageToolTipContent = path;
                }
            };

            return dlg;
        }

        private void showTimeExpirationInfo()
        {
            // Requires a non-null _clip. With info and a valid expiring time, the message formats
            // that date; with info but an invalid time, the message stays empty; without info,
            // string 348 is used.
            string message = "";
            
            if (_clip.hasTimeExpirationInfo() == true)
            {
                Time expiringTime = _clip.TimeExpirationInfo.ExpiringTime;
                if (expiringTime.Valid == true)
                {
                    var currentFormat = (Singleton<StringTable>.get().LanguageID == LANGUAGE_SET.KOREAN) ?
                        Time.KR_DATE_FORMAT : Time.DATE_FORMAT;

                    message = string.Format(Singleton<StringTable>.get()[347], ((DateTime)expiringTime).ToString(currentFormat));
                }
            }
            else
            {
                message = Singleton<StringTable>.get()[348];
            }

            showHeaderOnlyNotificationDialog(message).ShowDialog();
        }

        public bool UseFixedFilePath
        {
            get
            {
                return _useFixedPathForClipCopy;
            }
        }

        public string FixedFilePath
        {
            get
            {
                return _fixedFilePath;
            }
        }

        #endregion

        public bool ExportInProgress
        {
            get
            {
                // A clip copy counts as in progress only while the metadata writer is not paused;
                // a running video saver always counts. pause() uses this to decide whether
                // anything needs pausing.
                return (this.ClipCopyInProgress == true && this.MetaDataWriterPaused == false) || this.SaveAsVideoInProgress == true;
            }
        }

        public bool ExportPaused
        {
            get
            {
                // True when any of the three workers is paused; resume() returns at once when this
                // is false.
                return (this.ClipCopyPaused == true || this.MetaDataWriterPaused == true || this.SaveAsVideoPaused == true);
            }
        }

        public WebLogger WebLogger
        {
            get
            {
                return _webLogger;
            }
            set
            {
                _webLogger = value;
            }
        }

        public PasswordToggleBoxViewModel PasswordVM
        {
            get
            {
                // Created on first access and reused afterwards.
                return (_passwordViewModel != null) ? _passwordViewModel : _passwordViewModel = new PasswordToggleBoxViewModel();
            }
        }

        #region clip copier module
        /// <summary>
        /// Builds the export channel set from the tree. A checked ALL_CHANNELS node yields a copy
        /// of the full set; otherwise the set holds the Channel of each checked child, or -1 for a
        /// child that is not a channel item. Returns null if no node has that name.
        /// </summary>
        private ChannelSet targetCameras()
        {
            ChannelSet res = null;

            ChannelItemViewModel parent = _treeViewModel;
            if(parent != null)
            {
                (parent.Children as IEnumerable<TreeViewItemViewModel>).foreach_((cate) =>
                {
                    ChannelItemViewModel cateVM = cate as ChannelItemViewModel;
                    if (cateVM != null)
                    {
                        var cameraRootName = Singleton<StringTable>.get()[STR.ALL_CHANNELS];
                        if (cateVM.Name.Equals(cameraRootName))
                        {
                            if (cateVM.IsChecked == true)
                            {
                                res = _cameras.clone() as ChannelSet;
                            }
                            else
                            {
                                res = (cateVM.Children as IEnumerable<TreeViewItemViewModel>).transform<TreeViewItemViewModel, int>(new ChannelSet(),
                                    item => ((item as ChannelItemViewModel)?.Channel ?? -1), item => item.IsChecked) as ChannelSet;
                            }
                        }
                    }
                });
            }

            return res;
        }

        private void startClipCopy(bool async = true)
        {
            // Replaces _targetCameras with the tree selection on every run, even if validation
            // fails later.
            var newTargetCameras = targetCameras();
            bool hasTargetCameras = !newTargetCameras.empty();
            _targetCameras = newTargetCameras;

            Scope targetScope = null;

            // An enabled picker supplies the time. A disabled one takes that edge of _scope, or a
            // default Time when the scope or its edge is missing.
            Time beginTime = (BeginDTP.IsEnabled == true) ?
                new Time(BeginDTP.Value.value()) : _scope?.Begin?.Time ?? new Time();

            Time endTime = (EndDTP.IsEnabled == true) ?
                new Time(EndDTP.Value.value()) : _scope?.End?.Time ?? new Time();

            var context = _context;
            ChannelSet cameras = _targetCameras;
            bool isValidScope = true;

            // The copy never starts before the clip's original begin: with an original begin of
            // 10:00:00 and a chosen 09:55:00, it starts at 10:00:00.
            if ((_clip.OriginalBeginSpot.valid() == true) &&
                (beginTime < _clip.OriginalBeginSpot.Time))
            {
                beginTime = _clip.OriginalBeginSpot.Time;
            }
            // _scope is overwritten before validation, so a rejected attempt still leaves the new
            // range behind.
            _scope = new Scope((Spot)beginTime, (Spot)endTime);
            targetScope = _scope;
            // Equal begin and end pass this test.
            isValidScope = beginTime <= endTime;

            Profile.printGeneral(-1, "startClipCopy target cameras : {0}", cameras);
            Profile.printGeneral(-1, "startClipCopy time range     : [{0}] ~ [{1}]", beginTime, endTime);
            Profile.printGeneral(-1, "startClipCopy target scope   : {0}", targetScope);

            // Privacy info must exist for the selected cameras; the context checks this, with its
            // second argument set to true.
            bool hasPrivacyMasks = context.containsPrivacyInfo(cameras, true);

            string passwordRule = PwdBox.Password;
            string passwordRuleConfirm = ConfirmBox.Password;

            bool hasPasswordRule = Singleton<VersionInfo>.get().HasPasswordRule;
            int minOfPassword = 1;
            int msgId = -1;
            var result = new Tuple<bool, int>(false, -1);

            // The first failing check wins, in this order: empty password, password rule (only
            // when VersionInfo has one), empty confirmation, mismatch, no cameras, begin after
            // end, no privacy info. E.g. an empty password with no cameras reports only the
            // missing password.
            if (passwordRule.isNullOrEmpty() == true)
            {
                msgId = STR.CLIPCOPY_PASSWORD_REQUIRED;
            }
            else if ((hasPasswordRule == true) && (result = PasswordValidator.check(passwordRule, minOfPassword)).Item1 == false)
            {
                // result was assigned inside the condition above, so here it holds the failed
                // check's code, mapped with the minimum length of 1.
                msgId = PasswordValidator.messageCode(result.Item2, minOfPassword);
            }
            else if (passwordRuleConfirm.isNullOrEmpty() == true)
            {
                msgId = STR.CLIPCOPY_CONFIRM_PASSWORD_REQUIRED;
            }
            else if (passwordRule.equals(passwordRuleConfirm) == false)
            {
                msgId = STR.CLIPCOPY_PASSWORD_CONFIRM_MISMATCH;
            }
            else if(hasTargetCameras == false)
            {
                msgId = STR.NO_CHANNEL_SELECTED;
            }
            else if (isValidScope == false)
            {
                msgId = STR.GIVEN_TIME_RANGE_INVALID;
            }
            else if (hasPrivacyMasks == false)
            {
                msgId = STR.THERE_IS_NO_PRIVACY_INFO;
            }

            if (msgId > -1)
            {
                showAlertDialog(msgId).ShowDialog();

                return;
            }

            // The clip may rewrite the password before it is stored for the copy.
            _password = _clip.reviseClipPassword(passwordRule.clone() as string);

            string targetFilePath = "";

            // With a fixed folder, the name comes from the text box, gets an extension from
            // appendExtension and is joined to FixedFilePath. An empty name leaves the path empty,
            // which triggers the invalid-path alert below.
            if (UseFixedFilePath == true)
            {
                string targetFileName = TargetFileTextBox.Text;

                if (targetFileName.isNullOrEmpty() == false)
                {
                    targetFileName = targetFileName.appendExtension();

                    targetFilePath = $"{FixedFilePath}{System.IO.Path.DirectorySeparatorChar}{targetFileName}";
                }
            }
            else
            {
                // Without a fixed folder, the user picks an .exe path. The dialog's own overwrite
                // prompt does not replace the inquiry below, which asks again when the file
                // already exists.
                Microsoft.Win32.SaveFileDialog saveFile = new Microsoft.Win32.SaveFileDialog()
                {
                    DefaultExt = "exe",
                    OverwritePrompt = true,
                    Filter = "Clip Files (*.exe)|*.exe",
                    CheckFileExists = false,
                    CheckPathExists = false
                };

                if (saveFile.ShowDialog().value() == true)
                {
                    targetFilePath = saveFile.FileName;
                }
            }

            if (targetFilePath.isNullOrEmpty() == true)
            {
                showAlertDialog(STR.WARN_INVALID_PATH).ShowDialog();

                return;
            }

            bool exists = false;
            bool isValid = false;
            bool errByPermission = false;
            bool cancel = false;

            // An existing file is replaced only if all of these hold: the user agrees, it is not
            // the source clip's path, it can be opened with no sharing, it passes
            // validateFilePath, and it can be deleted.
            if (System.IO.File.Exists(targetFilePath) == true)
            {
                var inquiry = showInquiryDialog(STR.CLIPCOPY_ASK_OVERWRITE_EXISTING_ONE).ShowDialog();

                if (inquiry.value() == true)
                {
                    #region  원본 클립 파일과 동일한 경로인 경우
                    if(targetFilePath.equals(_clip.Path) == true)
                    {
                        isValid = false;
                        exists = true;
                    }
                    else
                    #endregion
                    {
                        string exceptionMessage = "";

                        try
                        {
                            // Opening with FileShare.None fails while another handle is open. The
                            // stream is closed at once, because only the open attempt matters.
                            using (System.IO.FileStream fs = new System.IO.FileStream(targetFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None))
                            {
                            }

                        }
                        catch (System.IO.IOException ex)
                        {
                            // IOException and UnauthorizedAccessException mark the file as locked
                            // or denied, which leads to the 'other process' message. Security and
                            // other exceptions are only logged, and they end in the invalid-path
                            // alert.
                            exceptionMessage = ex.Message;
                            errByPermission = true;
                        }
                        catch (System.Security.SecurityException ex)
                        {
                            exceptionMessage = ex.Message;
                        }
                        catch (UnauthorizedAccessException ex)
                        {
                            exceptionMessage = ex.Message;
                            errByPermission = true;
                        }
                        catch (Exception ex)
                        {
                            exceptionMessage = ex.Message;
                        }
                        finally
                        {
                            if (exceptionMessage.isNullOrEmpty() == false)
                            {
                                Profile.printGeneral(-1, "exception thrown for opening existing file : {0}", exceptionMessage);
                            }
                            else
                            {
                                // 사용 중이지 않는 파일 처리
                                isValid = targetFilePath.validateFilePath(this.UseFixedFilePath, this.FixedFilePath);
                            }
                        }

                        if(isValid == true)
                        {
                            exceptionMessage = "";

                            //기존의 파일 삭제
                            try
                            {
                                // The old file is deleted before the copy; a failed delete makes
                                // the path invalid.
                                System.IO.File.Delete(targetFilePath);
                            }
                            catch (System.IO.IOException ex)
                            {
                                exceptionMessage = ex.Message;
                                isValid = false;
                            }
                            finally
                            {
                                if (exceptionMessage.isNullOrEmpty() == false)
                                {
                                    Profile.printGeneral(-1, "exception thrown for deleting existing file : {0}", exceptionMessage);
                                }
                            }
                        }
                    }
                }
                else
                {
                    cancel = true;
                }
            }
            else
            {
                isValid = targetFilePath.validateFilePath(this.UseFixedFilePath, this.FixedFilePath);
            }

            // Outcomes: a declined overwrite shows a cancelled notice, the source path gives the
            // 'cannot overwrite source' alert, a locked file gives the 'in use' alert, and any
            // other rejection gives the invalid-path alert.
            if (isValid == false)
            {
                _path = "";

                if (cancel == true)
                {
                    int msgIdForNotification = STR.CANCELED;

                    showNotificationDialog(msgIdForNotification).ShowDialog();
                    return;
                }
                else
                {
                    int msgIdForAlert = -1, headerId = -1;

                    if (exists == true)
                    {
                        msgIdForAlert = STR.TRY_WITH_OTHER_FILE_PATH;
                        headerId = STR.CLIPCOPY_CANNOT_OVERWRITE_SOURCE;
                    }
                    else if (errByPermission == true)
                    {
                        msgIdForAlert = STR.TRY_WITH_OTHER_FILE_PATH;
                        headerId = STR.CLIPCOPY_OTHER_PROCESS_USING_THE_FILE;
                    }
                    else
                    {
                        msgIdForAlert = STR.WARN_INVALID_PATH;
                    }

                    if (msgIdForAlert != -1 || headerId != -1)
                    {
                        showAlertDialog(msgIdForAlert, headerId).ShowDialog();
                        return;
                    }
                }
            }
            else
            {
                _path = targetFilePath.clone() as string;

                // With a fixed folder, the directory is created first, and the copy starts only if
                // that succeeds.
                if (this.UseFixedFilePath == false || targetFilePath.createFixedFileDirectory() == true)
                {
                    // OEM 9001 shows the expiration notice as a modal dialog before the copy
                    // begins.
                    if ((Int32)(Singleton<VersionInfo>.get().Oem) == 9001)
                    {
                        #region 만료 정보 안내
                        showTimeExpirationInfo();
                        #endregion
                    }

                    startClipCopyImpl(async);
                }
            }
        }

        private void startClipCopyImpl(bool async = true)
        {
            // The metadata writer is set up with the same path, scope and cameras as the copy.
            MetaDataWriterOption metaDataWriterOption = 
                new MetaDataWriterOption(_path, _scope, null, _targetCameras, UInt32.MinValue);

            // Workers are created once; on later runs they are reset and given a new option, so
            // their callbacks are assigned only at creation.
            if (_metaDataWriter == null)
            {
                _metaDataWriter = new MetaDataWriter(_clip, _context, metaDataWriterOption)
                    {
                        FnOnPhaseUpdate = onMetaDataWriterPhaseUpdated,
                        FnOnProgressUpdate = onMetaDataWriterProgressUpdated,
                        OnDone = onMetaDataWriterDone
                    };
            }
            else
            {
                _metaDataWriter.reset();
                _metaDataWriter.Option = metaDataWriterOption;
            }

            ClipCopyOption clipCopyOption =
                new ClipCopyOption
                {
                    Cameras = _targetCameras,
                    Scope = _scope,

                    Path = _path,
                    Password = _password,
                    PlayerPath = _playerPath,

                    Slice = true,
                    MaxFileSize = (SplitFileSizeCbx.SelectedItem as DescriptionDataObject_<UInt64>).Value
                };

            if (_clipCopier == null)
            {
                // The copier is given the metadata writer and the callbacks that report phases,
                // progress, scope changes, measurements, finished sections and completion back to
                // this window.
                _clipCopier = new ClipCopier(_clip, _context, clipCopyOption)
                {
                    FnOnPhaseUpdate = onClipCopyPhaseUpdated,
                    FnOnProgressUpdate = onClipCopyProgressUpdated,
                    // 구간 확장의 경우 반영하기 위해
                    FnOnScopeUpdated = onClipCopyScopeUpdated,
                    FnSelectScope = selectScope,
                    FnOnMeasuringCompleted = onClipCopyMeasuringCompleted,
                    FnOnSectionFinished = onClipCopySectionFinished,
                    OnDone = onClipCopyDone,
                    MetaDataWriter = _metaDataWriter
                };
            }
            else
            {
                _clipCopier.reset();
                _clipCopier.Option = clipCopyOption;
            }

            // The pump below keeps the UI thread processing messages, including the posted
            // callbacks, until the copier reports Done. Only then is the copier reset and the
            // reserved actions run.
            _clipCopier.start();

            DispatcherPump.doEvents(() => checkClipCopyDone());

            _clipCopier.reset();

            // _reservedAction is set by onClipCopySectionFinished when the web log cannot be sent,
            // and it removes the section file. It runs after the copier is reset, followed by any
            // action reserved in Preference.
            _reservedAction?.Invoke();
            Singleton<Preference>.get().ClipCopy.ReservedAction?.Invoke();
        }


        /// <summary>
        /// Asks the clip to load its scope list for the selected cameras and range. Unlike
        /// startClipCopy, disabled pickers fall back to the context's first and last spots; the
        /// result is only logged.
        /// </summary>
        private void loadScope()
        {
            var context = _context;
            var clip = _clip;

            Time beginTime = (BeginDTP.IsEnabled == true) ?
                new Time(BeginDTP.Value.value()) :
                context.firstSpot().Time;

            Time endTime = (EndDTP.IsEnabled == true) ?
                new Time(EndDTP.Value.value()) :
                context.lastSpot().Time;

            var targetCameras = this.targetCameras();

            var loaded = clip.loadScopeList(targetCameras, beginTime, endTime);

            Profile.printProtocol(
                -1, "Scope loading [{0}] for {1} ~ {2} (ch: {3})", loaded ? "success" : "failure", beginTime, endTime, targetCameras);
        }

        /// <summary>
        /// 클립 복사 취소
        /// </summary>
        private void cancelClipCopy(bool force=false)
        {
            // The copier is paused, and the dispatcher is pumped until it confirms, so no work
            // continues while the question is shown; a forced cancel skips the question. If the
            // copier is paused, yes cancels it, and no resumes it and waits until it runs again.
            if (this.ClipCopyInProgress == true)
            {
                _clipCopier.pause(true);
                DispatcherPump.doEvents(() =>
                {
                    return _clipCopier.checkPaused();
                });
            }

            bool proceedWithoutPrompt = (force == true) ? true : showInquiryDialog(STR.STOP_CLIP_COPY_DETAIL, STR.ASK_STOP_CLIP_COPY).ShowDialog().value();
            if (this.ClipCopyPaused == true)
            {
                if (proceedWithoutPrompt == true)
                {
                    _clipCopier.cancel(false, true);
                }
                else
                {
                    _clipCopier.resume(true);
                    DispatcherPump.doEvents(() =>
                    {
                        return _clipCopier.checkRunning();
                    });
                }
            }
        }

        private void pauseClipCopy()
        {
            // Uses pauseAndSync(true); pause() then reads the copier's Paused flag to report the
            // result.
            _clipCopier.pauseAndSync(true);
        }

        private void pauseMetaDataWriter()
        {
            _metaDataWriter.pauseAndSync(true);
        }

        private void resumeClipCopy() => _clipCopier.resume(true);

        private void resumeMetaDataWriter() => _metaDataWriter.resume(true);

        /// <summary>
        /// 클립복사기 구간 변경 시 이벤트 핸들러
        /// </summary>
        /// <param name="scope"></param>
        private void onClipCopyScopeUpdated(Scope scope)
        {
            // Invoke is synchronous: the worker waits until the pickers and _scope show the
            // changed range. The video saver uses this handler too.
            this.Dispatcher.Invoke(DispatcherPriority.Send, new Action<Scope>(onClipCopyScopeUpdatedImpl), scope);
        }
        private void onClipCopyScopeUpdatedImpl(Scope scope)
        {
            // Invalid scopes are ignored. A valid one is copied, so later changes by the worker do
            // not affect _scope.
            if (scope.valid())
            {
                this.BeginDTP.Value = (DateTime)scope.Begin.Time;
                this.EndDTP.Value = (DateTime)scope.End.Time;

                _scope = scope.clone() as Scope;
            }
        }

        /// <summary>
        /// 클립 복사기의 현재 phase 변경 시 호출되는 이벤트 핸들러
        /// </summary>
        /// <param name="phase"></param>
        private void onClipCopyPhaseUpdated(int phase)
        {
            // BeginInvoke posts the update without blocking the worker, unlike the scope,
            // metadata-writer and video-saver handlers, which use Invoke.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action<int>(onClipCopyPhaseUpdatedImpl), phase);
        }
        private void onClipCopyPhaseUpdatedImpl(int phase)
        {
            // START disables the copy controls and shows Cancel, and CANCELING disables everything
            // including Cancel. Every phase resets the bar to 0.
            if (phase == ClipCopier.PHASE.START)
            {
                onClipCopyStarted();
            }

            if (phase == ClipCopier.PHASE.CANCELING)
            {
                onClipCopyCanceling();
            }

            int msgId = PhaseMessage.toStringCode((ClipCopier.PHASE)phase);
            ProgStepDesc.Content = Singleton<StringTable>.get()[msgId];
            Progress.Value = 0;
        }

        /// <summary>
        /// 클립 복사기의 현재 진행 step 및 진행률 갱신 시 호출되는 이벤트 핸들러
        /// </summary>
        /// <param name="step"></param>
        /// <param name="percent"></param>
        private void onClipCopyProgressUpdated(int step, int percent)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action<int, int>(onClipCopyProgressUpdatedImpl), step, percent);
        }
        private void onClipCopyProgressUpdatedImpl(int step, int percent)
        {
            int msgId = PhaseMessage.toStringCode((ClipCopier.PHASE)step);
            ProgStepDesc.Content = Singleton<StringTable>.get()[msgId];
            Progress.Value = percent;
        }

        /// <summary>
        /// Called by the copier after it has measured the sections. It runs off the UI thread,
        /// except for the final dialog.
        /// </summary>
        private bool onClipCopyMeasuringCompleted(string name, Dictionary<int, ClipCopyMeasuredResult> mis)
        {
            foreach (var kv in mis)
            {
                #region capture of the original start spot
                ClipCopyMeasuredResult measured = kv.Value;

                Spot originalBegin = measured.OriginalBeginSpot;
                Scope targetScope = measured.Scope;
                // Each section's scope is moved forward to its original begin spot when it starts
                // earlier, matching the clamp in startClipCopy. E.g. a section starting at 09:58
                // with an original begin of 10:00 becomes 10:00 to its old end.
                if ((targetScope.valid() == true) && 
                    (originalBegin.valid() == true) && (targetScope.Begin < originalBegin))
                {
                    measured.Scope = new Scope(originalBegin, targetScope.End);
                }
                #endregion
            }

            #region cloud monitoring

            // With the web service on, each section is checked through _context for privacy masks;
            // the results are not kept here.
            if (Singleton<Preference>.get().WorkWithWebService == true)
            {
                if (mis.count() > 0)
                {
                    ChannelSet cameras = _clipCopier?.Option.Cameras ?? new ChannelSet();

                    mis.forKeys((section) =>
                    {
                        var measured = mis.at(section);

                        var scope = measured.Scope;
                        var origin = measured.OriginalBeginSpot;

                        _context?.containsPrivacyMask(cameras, scope, origin);
                    }, null);
                }
            }

            // With a valid serial, the shared Masked flag records whether any section has masks
            // for the target cameras, checked through the PrivacyContext singleton.
            // onClipCopySectionFinished sends this flag, and onClipCopyDone clears it.
            if (Singleton<WebClientSharedSection>.get().HasValidSerial == true)
            {
                #region masked attribute raise
                if (mis.empty() == false)
                {
                    bool masked = mis.Values?.Any(measured => (Singleton<PrivacyContext>.get().containsPrivacyMask(_targetCameras, measured.Scope, measured.OriginalBeginSpot) == true)) == true;

                    Singleton<WebClientSharedSection>.get().Masked = masked;
                }
                #endregion
            }
            #endregion

            // The measurement window is shown as a modal dialog on the UI thread, and its dialog
            // result is handed back to the copier.
            return (bool)this.Dispatcher.Invoke(DispatcherPriority.Send, new Func<bool>(
                delegate
                {
                    return new MeasuredInfoWindow(this, name, mis, 0x01).ShowDialog().value();
                }
                ));
        }

        /// <summary>
        /// Returns false unless web logging is on and the serial is valid. In that case the saved
        /// file's length is read; a zero or unreadable length also gives false, and no log is sent.
        /// </summary>
        private bool onClipCopySectionFinished(string path, ClipCopyMeasuredResult measured)
        {
            bool res = false;

            if (Singleton<VersionInfo>.get().UseWebLog == true)
            {
                WebClientSharedSection inst = Singleton<WebClientSharedSection>.get();
                if (inst.HasValidSerial == true)
                {
                    bool masked = inst.Masked;

                    #region file access
                    Int64 targetSize = 0;
                    try
                    {
                        using (var targetStream = System.IO.File.Open(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                        {
                            targetSize = targetStream?.Length ?? 0;
                        }
                    }
                    catch (Exception ex)
                    {
                        Profile.printProtocol(-1, "Opening Saved File for Length Check Failed : {0}", ex.Message.ToString());
                    }
                    #endregion

                    if (res = targetSize > 0)
                    {
                        // SimulateError path: cancels the copy, wraps the failure callback so that
                        // it first reserves removal of the current section file, then invokes the
                        // wrapper at once.
                        if (Singleton<Preference>.get().SimulateError == true)
                        {
                            _clipCopier.cancel(false, false);

                            var removalTarget = _clipCopier.CurrentSectionPath.clone() as string;
                            var fnOnSendFailure = _webLogger.FnOnSendFailure.clone() as Action;
                            _webLogger.FnOnSendFailure = () =>
                            {
                                _reservedAction = () => removalTarget.remove();
                                Invoker.invoke(fnOnSendFailure);
                            };

                            Invoker.invoke(_webLogger.FnOnSendFailure);
                        }
                        else
                        {
                            #region event chain simulation
                            // The failure callback is detached during the send and restored only
                            // when the send succeeds. On failure, removal of the section file is
                            // reserved, the copy is cancelled and the saved callback is invoked
                            // directly.
                            var reservedOnSendFailure = _webLogger.FnOnSendFailure.clone() as Action;
                            _webLogger.FnOnSendFailure = null;

                            if (Singleton<VersionInfo>.get().IsMIVENIX)
                            {
                                // The record type follows the build; the BType record also carries
                                // the clip's expiration info.
                                res = new MIVENIXLogJson(inst.User, inst.ClipFileName,
                                    inst.LocalAddress,
                                    (int)MIVENIXLogJson.OPERATION.COPY, masked, path, targetSize).sendBy(_webLogger);
                            }
                            else
                            {
                                res = new BTypeLogJson(inst.User, inst.ClipFileName,
                                        inst.LocalAddress,
                                        (int)MIVENIXLogJson.OPERATION.COPY,
                                        masked, path, targetSize, _clip?.TimeExpirationInfo).sendBy(_webLogger);
                            }

                            if (res == false)
                            {
                                var removalTarget = _clipCopier.CurrentSectionPath.clone() as string;

                                _reservedAction = () => removalTarget.remove();
                                _clipCopier.cancel(false, false);

                                Invoker.invoke(reservedOnSendFailure);
                            }
                            else
                            {
                                _webLogger.FnOnSendFailure = reservedOnSendFailure.clone() as Action;
                            }
                            #endregion
                        }
                    }
                }
            }
            return res;
        }

        private void onClipCopyStarted()
        {
            enableClipCopyControls(false);
        }

        private void onClipCopyCanceling()
        {
            enableClipCopyControls(false, true);
        }

        private void onClipCopyDone()
        {
            // The controls come back first, then Masked is cleared so the next copy starts
            // unmasked.
            enableClipCopyControls(true);

            if(Singleton<VersionInfo>.get().UseWebLog == true)
            {
                Singleton<WebClientSharedSection>.get().Masked = false;
            }

            if (_clipCopier != null)
            {
                if (_clipCopier.Result == true)
                {
                    // On success, with the completion popup enabled, either Explorer opens
                    // directly on the file through the dialog's click handler, or the dialog is
                    // shown. The progress reset happens only in this popup branch.
                    if (Singleton<Preference>.get().ClipCopy.PopUpMessageOnComplete == true)
                    {
                        var successDialog = showCompletionDialog(path: _clipCopier.Option.Path, hdrStrId: 86);

                        if (Singleton<VersionInfo>.get().ClipCopyPopUpSavedFolderOnSuccess == true)
                        {
                            successDialog.OnClickHandler(this, null);
                        }
                        else
                        {
                            successDialog.ShowDialog();
                        }

                        resetProgress();
                    }
                }
                else
                {
                    int msgId = -1;

                    int errCode = -1;

                    int skipMsgId = -1;

                    // Copier error -101 hands over to the metadata writer's error: that code picks
                    // the detail message and label 87, or 76 when the code is -1. Other copier
                    // errors give label 77, or 76 for -1.
                    errCode = _clipCopier.Error;
                    if(errCode ==-101)
                    {
                        errCode = _metaDataWriter.Error;

                        if (errCode != -1)
                        {
                            skipMsgId = ErrorMessage.toStringCode((MetaDataWriter.ERROR)errCode);
                        }

                        msgId = (errCode == -1) ? 76 : 87;
                    }
                    else
                    {
                        if (errCode != -1)
                        {
                            skipMsgId = ErrorMessage.toStringCode((ClipCopier.ERROR)errCode);
                        }

                        msgId = (errCode == -1) ? 76 : 77;
                    }

                    if (msgId != -1)
                    {
                        var msgIdShown = msgId;

                        // The detail message goes to the label only when details are on and the
                        // alert box is not used for them.
                        if (Singleton<Preference>.get().ClipCopy.DisplayErrorDetailOnAlertBox == false &&
                            Singleton<Preference>.get().ClipCopy.DisplayErrorDetail == true)
                        {
                            msgIdShown = skipMsgId;
                        }

                        ProgStepDesc.Content = Singleton<StringTable>.get()[msgIdShown];
                    }

                    // With error code -1, the current section file is deleted.
                    if (errCode == -1)
                    {
                        (_clipCopier?.CurrentSectionPath ?? "").remove();
                    }

                    // When details go to an alert box, the slice-size failure gets its own header;
                    // other messages have none.
                    if (skipMsgId != -1 && Singleton<Preference>.get().ClipCopy.DisplayErrorDetailOnAlertBox == true)
                    {
                        var headerId = -1;
                        if (skipMsgId == STR.CANNOT_SLICE_CLIP_TO_GIVEN_SIZE_DETAIL)
                        {
                            headerId = STR.CANNOT_SLICE_CLIP_TO_GIVEN_SIZE;
                        }

                        showAlertDialog(skipMsgId, headerId)?.ShowDialog();
                    }
                }
            }
        }

        private void onMetaDataWriterPhaseUpdated(int phase)
        {
            // Uses Invoke, not BeginInvoke, so the metadata writer waits for each update.
            this.Dispatcher.Invoke(DispatcherPriority.Send, new Action<int>(onMetaDataWriterPhaseUpdatedImpl), phase);
        }
        private void onMetaDataWriterPhaseUpdatedImpl(int phase)
        {
            int msgId = PhaseMessage.toStringCode((MetaDataWriter.PHASE)phase);
            ProgStepDesc.Content = Singleton<StringTable>.get()[msgId];
            Progress.Value = 0;
        }

        private void onMetaDataWriterProgressUpdated(int step, int percent)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Send, new Action<int, int>(onMetaDataWriterProgressUpdatedImpl), step, percent);
        }
        private void onMetaDataWriterProgressUpdatedImpl(int step, int percent)
        {
            // Progress from the metadata writer is shown only while the copier's Phase is not
            // negative.
            if (_clipCopier.Phase > -1)
            {
                int msgId = PhaseMessage.toStringCode((MetaDataWriter.PHASE)step);
                ProgStepDesc.Content = Singleton<StringTable>.get()[msgId];
                Progress.Value = percent;
            }
        }

        private void onMetaDataWriterDone()
        {
            if (_metaDataWriter != null)
            {
                Profile.printProtocol(
                    -1, "Meta Data Writer Result : {0} / File : {1}", _metaDataWriter.Result, _metaDataWriter.Option.Path);
            }
        }

        private bool checkClipCopyDone()
        {
            return _clipCopier.Done;
        }

        private void collectClipCopyControls()
        {
            // The chained add returns the list. RuleBtn is added with a predicate tied to
            // HasPasswordRule.
            _clipCopyControls
                .add(CopyBtn)
                .add(BeginChk)
                .add(EndChk)
                .add(BeginDTP)
                .add(EndDTP)
                .add(PasswordLbl)
                .add(ConfirmLbl)
                .add(ChannelsTV)
                .add(ClipCopyRdo)
                .add(SaveAsVideoRdo)
                .add(IncludeAudioChkBox)
                .add(SplitFileSizeCbx)
                .add(PwdBox)
                .add(PasswordLbl)
                .add(ConfirmBox)
                .add(ConfirmLbl)
                .add(CancelBtn)
                .add(CloseBtn)
                .add(RuleBtn, (elem) => Singleton<VersionInfo>.get().HasPasswordRule == true);
        }

        private void enableClipCopyControls(bool enable, bool canceling = false)
        {
            // The Cancel button gets the opposite of the others unless a cancel is under way. The
            // date pickers are re-enabled only when their checkbox allows it.
            ControlHelper.enable(_clipCopyControls, enable,
                new List<Control>()
                    .add(CancelBtn, (c) => canceling == false)
                    .add(BeginDTP, (c) => enable == true && ControlHelper.isChecked(BeginChk))
                    .add(EndDTP, (c) => enable == true && ControlHelper.isChecked(EndChk)));

            // Copy and Cancel swap visibility: Copy is hidden and Cancel shown while work runs,
            // and the reverse when it ends.
            CopyBtn.Visibility = (enable == false) ? Visibility.Hidden : Visibility.Visible;
            CancelBtn.Visibility = (enable == true) ? Visibility.Hidden : Visibility.Visible;
        }


        /// <summary>
        /// Null-safe: before the first run this flag and the ones below read false.
        /// </summary>
        public bool ClipCopyInProgress
        {
            get
            {
                return _clipCopier?.Running ?? false;
            }
        }

        public bool ClipCopyCanceling
        {
            get
            {
                return _clipCopier != null ? _clipCopier.Phase == ClipCopier.PHASE.CANCELING : false;
            }
        }

        public bool MetaDataWriterInProgress
        {
            get
            {
                return _metaDataWriter?.Running ?? false;
            }
        }

        public bool ClipCopyPaused
        {
            get
            {
                return _clipCopier?.Paused ?? false;
            }
        }

        public bool MetaDataWriterPaused
        {
            get
            {
                return _metaDataWriter?.Paused ?? false;
            }
        }
        #endregion

        #region save as video moduel
        private void startSaveAsVideo()
        {
            var newTargetCameras = targetCameras();

            bool hasTargetCameras = !newTargetCameras.empty();
            _targetCameras = newTargetCameras;

            Scope targetScope = null;

            // Differs from startClipCopy: disabled pickers give a default Time rather than the
            // stored scope edge, the begin is not clamped to the clip's original start, and no
            // password is involved.
            Time beginTime = (BeginDTP.IsEnabled == true) ?
                new Time(BeginDTP.Value.value()) : (new Time());

            Time endTime = (EndDTP.IsEnabled == true) ?
                new Time(EndDTP.Value.value()) : (new Time());

            var context = _context;
            ChannelSet cameras = _targetCameras;
            bool isValidScope = true;

            _scope = new Scope((Spot)beginTime, (Spot)endTime);
            targetScope = _scope;

            Profile.printGeneral(-1, "startSaveAsVideo target cameras : {0}", cameras);
            Profile.printGeneral(-1, "startSaveAsVideo time range     : [{0}] ~ [{1}]", beginTime, endTime);
            Profile.printGeneral(-1, "startSaveAsVideo target scope   : {0}", targetScope);

            bool hasPrivacyMasks = false;
            #region  both cases avoiding slowness
            if (context != null)
            {
                // A privacy mask counts if any ReversedMap entry for a selected camera is true;
                // failing that, if any selected camera has objects in the context.
                if (context.ReversedMap.Any(kv => kv.Value == true && kv.Key.in_(cameras, null) == true) == true)
                {
                    hasPrivacyMasks = true;
                }
                else
                {
                    hasPrivacyMasks = cameras.Any(cam => context.objects(cam, true).count() > 0);
                }
            }
            #endregion

            int msgId = -1;

            if (hasTargetCameras == false)
            {
                msgId = STR.NO_CHANNEL_SELECTED;
            }
            else if (isValidScope == false)
            {
                msgId = STR.GIVEN_TIME_RANGE_INVALID;
            }
            else if (hasPrivacyMasks == false)
            {
                msgId = STR.THERE_IS_NO_PRIVACY_INFO;
            }

            if (msgId > -1)
            {
                showAlertDialog(msgId).ShowDialog();

                return;
            }

            #region 컨테이너 파일 선택
            string targetFilePath = "";

            if (UseFixedFilePath == true)
            {
                string targetFileName = TargetFileTextBox.Text;

                if (targetFileName.isNullOrEmpty() == false)
                {
                    targetFileName = targetFileName.appendExtension();

                    targetFilePath = $"{FixedFilePath}{System.IO.Path.DirectorySeparatorChar}{targetFileName}";
                }
            }
            else
            {
                // The file filter follows the selected codec; avi is only the default extension.
                var codec = (PARAM_SAVE_VIDEO.VIDEO_CODEC)(int)(CompressionCbx.SelectedValue);

                Microsoft.Win32.SaveFileDialog saveFile = new Microsoft.Win32.SaveFileDialog()
                {
                    DefaultExt = "avi",
                    OverwritePrompt = true,
                    Filter = PARAM_SAVE_VIDEO_EXTENSION.containerFileFilter(codec),
                    CheckFileExists = false,
                    CheckPathExists = false
                };

                if (saveFile.ShowDialog().value() == true)
                {
                    targetFilePath = saveFile.FileName;
                }
            }
            #endregion

            #region 대상 경로 유효 여부 확인
            if (targetFilePath.isNullOrEmpty() == false)
            {
                bool exists = false;
                bool isValid = false;
                bool errByPermission = false;
                bool cancel = false;

                // The working folder is everything before the last directory separator of the
                // chosen path.
                var workDir = (targetFilePath as string).Substring(0, (targetFilePath as string).LastIndexOf(System.IO.Path.DirectorySeparatorChar));

                uint workDirFreeSpace = Core.directoryFreeSpace(workDir);

                // Free space must be at least 2000*1024 in the units Core.directoryFreeSpace
                // returns. The log prints the value divided by 1024, with the remainder as
                // hundredths: 3,074,560 is logged as 3002.50KB.
                var enough = workDirFreeSpace >= 2000 * 1024;

                Profile.printGeneral(-1, "Current Directory - {0} (Free:{1}.{2}KB)",
                    workDir, workDirFreeSpace / 1024,
                    MathExtension.round(MathExtension.toFloat32(MathExtension.toInt32(workDirFreeSpace % 1024, false), false) / 1024.0f * 100.0f));

                // With too little space the path is never checked, so isValid stays false and the
                // insufficient-space alert is chosen below.
                if (enough == true)
                {
                    if (System.IO.File.Exists(targetFilePath) == true)
                    {
                        var inquiry = showInquiryDialog(STR.CLIPCOPY_ASK_OVERWRITE_EXISTING_ONE).ShowDialog();

                        if (inquiry.value() == true)
                        {
                            #region  원본 클립과 동일한 이름인 경우
                            // Here the path is compared with the clip's Name, whereas clip copy
                            // compares it with the clip's Path.
                            if (targetFilePath.equals(_clip.Name) == true)
                            {
                                isValid = false;
                                exists = true;
                            }
                            else
                            #endregion
                            {
                                string exceptionMessage = "";

                                try
                                {
                                    using (System.IO.FileStream fs = new System.IO.FileStream(targetFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None))
                                    {
                                    }
                                }
                                catch (System.IO.IOException ex)
                                {
                                    exceptionMessage = ex.Message;
                                    errByPermission = true;
                                }
                                catch (System.Security.SecurityException ex)
                                {
                                    exceptionMessage = ex.Message;
                                }
                                catch (UnauthorizedAccessException ex)
                                {
                                    exceptionMessage = ex.Message;
                                    errByPermission = true;
                                }
                                catch (Exception ex)
                                {
                                    exceptionMessage = ex.Message;
                                }
                                finally
                                {
                                    if (exceptionMessage.isNullOrEmpty() == false)
                                    {
                                        Profile.printGeneral(-1, "exception thrown for opening existing file : {0}", exceptionMessage);
                                    }
                                    else
                                    {
                                        // 사용 중이지 않는 파일 처리
                                        isValid = targetFilePath.validateFilePath(this.UseFixedFilePath, this.FixedFilePath);
                                    }
                                }

                                if (isValid == true)
                                {
                                    exceptionMessage = "";

                                    //기존의 파일 삭제
                                    try
                                    {
                                        System.IO.File.Delete(targetFilePath);
                                    }
                                    catch (System.IO.IOException ex)
                                    {
                                        exceptionMessage = ex.Message;
                                        isValid = false;
                                    }
                                    finally
                                    {
                                        if (exceptionMessage.isNullOrEmpty() == false)
                                        {
                                            Profile.printGeneral(-1, "exception thrown for deleting existing file : {0}", exceptionMessage);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            cancel = true;
                        }
                    }
                    else
                    {
                        isValid = targetFilePath.validateFilePath(this.UseFixedFilePath, this.FixedFilePath);
                    }
                }

                if (isValid == false)
                {
                    _path = "";

                    if (cancel == true)
                    {
                        int msgIdForNotification = STR.CANCELED;

                        showNotificationDialog(msgIdForNotification).ShowDialog();
                        return;
                    }
                    else
                    {
                        int msgIdForAlert = -1, msgIdForHeader = -1;

                        if (exists == true)
                        {
                            msgIdForAlert = STR.TRY_WITH_OTHER_FILE_PATH;
                            msgIdForHeader = STR.CLIPCOPY_CANNOT_OVERWRITE_SOURCE;
                        }
                        else if (errByPermission == true)
                        {
                            msgIdForAlert = STR.TRY_WITH_OTHER_FILE_PATH;
                            msgIdForHeader = STR.CLIPCOPY_OTHER_PROCESS_USING_THE_FILE;
                        }
                        else if (enough == false)
                        {
                            msgIdForAlert = STR.TRY_WITH_OTHER_FILE_PATH;
                            msgIdForHeader = STR.INSUFFICIENT_FREE_SPACE;
                        }
                        else
                        {
                            msgIdForAlert = STR.WARN_INVALID_PATH;
                        }

                        if (msgIdForAlert != -1 || msgIdForHeader != -1)
                        {
                            showAlertDialog(msgIdForAlert, msgIdForHeader).ShowDialog();
                            return;
                        }
                    }
                }
                else
                {
                    _path = targetFilePath.clone() as string;

                    if (this.UseFixedFilePath == false || targetFilePath.createFixedFileDirectory() == true)
                    {
                        startSaveVideoImpl();
                    }
                }
            }
            #endregion
        }

        private void startSaveVideoImpl()
        {
            // Takes a snapshot of the run's inputs. owner is the context's selected camera, and
            // the last frame of the screen pane hosting it supplies the start spot; both the frame
            // and the spot may be null.
            var cameraSet = _targetCameras;
            var scope = _scope;
            var path = _path;
            var owner = _context.selected();
            var fe = _screen?.paneByHostCamera(owner)?.LastFrame;
            var begin = fe?.Spot;
            var option = currentSaveVideoOption();

            // Privacy zones, both OSD watermarks and the video options travel together in one
            // VideoSaverOption.
            var zones = _clip.PrivacyZones.toList((kv) => new PrivacyZoneInfo(kv.Key, kv.Value));

            var upperOSD = _clip.OSDWaterMark;
            var lowerOSD = _clip.ServiceOSDWaterMark;

            if (Singleton<Preference>.get().ClipCopy.SupportPreview == true)
            {
                // A 320 by 240 preview is opened only when the frame size is known, and its hosted
                // child handle is passed to the saver.
                UInt16 width = (fe != null) ? fe.Width : (UInt16)0, height = (fe != null) ? fe.Height : (UInt16)0;
                if (width != 0 && height != 0)
                {
                    var w = 320;
                    var h = 240;

                    _preview = new Win32HostWindow(this, w, h)
                    {
                        ShowActivated = true
                    };

                    _preview.Show();
                }

                if (_preview != null)
                {
                    option.ParentHandle = _preview.HostedChild.Control;
                    option.UsePreview = true;
                }
            }

            var saveVideoOption =
                new VideoSaverOption(cameraSet, scope, path, owner, begin, option, zones,
                                     upperOSD, lowerOSD);

            if (_saver == null)
            {
                // Created once. The scope callback is the clip-copy handler, which updates the
                // pickers and _scope.
                _saver = new VideoSaver(_clip, _context, saveVideoOption)
                    {
                        Name = "VideoSaver",
                        FnOnPhaseUpdate = onVideoSaverPhaseUpdated,
                        FnOnDurationUpdate = onVideoSaverDurationUpdated,
                        FnOnProgressUpdate = onVideoSaverProgressUpdated,
                        OnDone = onVideoSaverDone,
                        FnSelectScope = selectScope,
                        FnOnScopeUpdated = onClipCopyScopeUpdated
                    };
            }
            else
            {
                _saver.reset();
                _saver.Option = saveVideoOption;
            }

            // Blocks in the same way as the clip copy path: the dispatcher is pumped until the
            // saver is Done, then the saver is reset.
            _saver.start();

            DispatcherPump.doEvents(() => checkSaveAsVideoDone());

            _saver.reset();
        }

        private void cancelSaveAsVideo(bool force = false)
        {
            // Pauses the saver and waits, then asks whether to stop unless the cancel is forced.
            // Partial saving is asked about only when not forced and AskPartialSaveOnCancel is on;
            // the && skips that question otherwise.
            var saver = _saver;
            if (saver != null)
            {
                saver.pause(true);
                DispatcherPump.doEvents(() =>
                {
                    return (saver.Paused == true);
                });

                #region 강제 취소가 아니면 취소 여부 및 부분 저장 여부 확인
                if (force == true || 
                    true == showInquiryDialog(STR.ASK_STOP_SAVE_AS_VIDEO).ShowDialog().value())
                {
                    bool partial = (force ?
                        false : Singleton<Preference>.get().ClipCopy.AskPartialSaveOnCancel) &&
                        true == showInquiryDialog(STR.SAVE_VIDEO_ASK_COMPLETE_BY_PARTIAL, STR.SAVE_VIDEO_INCOMPLETE).ShowDialog().value();
                    saver.Partial = partial;
                    saver.cancel(false, true);
                }
                #endregion

                // Resumes in every case; when the user declined to stop, this simply continues the
                // save.
                saver.resume(true);
            }
        }

        private void pauseSaveAsVideo()
        {
            var saver = _saver;
            if (saver != null)
            {
                saver.pause(true);
                DispatcherPump.doEvents(() =>
                {
                    return (saver.Paused == true);
                });
            }
        }

        private void resumeSaveAsVideo()
        {
            var saver = _saver;
            if (saver != null)
            {
                saver.resume(true);
            }
        }

        private bool checkSaveAsVideoDone()
        {
            // A missing saver counts as done, so the pump cannot wait forever.
            return _saver?.Done ?? true;
        }

        private void collectSaveAsVideoControls()
        {
            var ctrls = _saveAsVideoControls;
            if (ctrls != null)
            {
                ctrls.add(ClipCopyRdo)
                    .add(SaveAsVideoRdo)
                    .add(BeginChk)
                    .add(EndChk)
                    .add(BeginDTP)
                    .add(EndDTP)
                    .add(ChannelsTV)
                    .add(IncludeAudioChkBox)
                    .add(CompressionCbx)
                    .add(CompressionOptionCbx)
                    .add(ResolutionCbx)
                    .add(AspectRatioCbx)
                    .add(BlockReduceChkBox)
                    .add(BitRateUpDown)
                    .add(BitRateSldr)
                    .add(KeyFrameIntervalUpDown)
                    .add(KeyFrameIntervalSldr)
                    .add(VideoQualityUpDown)
                    .add(VideoQualitySldr)
                    .add(MaxFileSizeUpDown)
                    .add(MaxFileSizeSldr)
                    .add(FileSliceChkBox)
                    .add(FileSizeLimitChkBox)
                    .add(CopyBtn)
                    .add(CancelBtn)
                    .add(CloseBtn);
            }
        }

        private void enableSaveAsVideoControls(bool enable)
        {
            // Controls in the second list get their own condition instead of the plain enable
            // flag.
            ControlHelper.enable(_saveAsVideoControls, enable,
                new List<Control>()
                    .add(CancelBtn)
                    .add(BeginDTP, (c) => enable == true && ControlHelper.isChecked(BeginChk))
                    .add(EndDTP, (c) => enable == true && ControlHelper.isChecked(EndChk))
                    .add(IncludeAudioChkBox, (c) => enable == true && enableAudioIfValid() == false)
                    .add(BitRateSldr, (c) => enable == true && (Int32)CompressionOptionCbx.SelectedValue != 1)
                    .add(BitRateUpDown, (c) => enable == true && (Int32)CompressionOptionCbx.SelectedValue != 1)
                    .add(VideoQualitySldr, (c) => enable == true && (Int32)CompressionOptionCbx.SelectedValue != 2)
                    .add(VideoQualityUpDown, (c) => enable == true && (Int32)CompressionOptionCbx.SelectedValue != 2)
                );

            CopyBtn.Visibility = (enable == false) ? Visibility.Hidden : Visibility.Visible;
            CancelBtn.Visibility = (enable == true) ? Visibility.Hidden : Visibility.Visible;
        }

        private void onVideoSaverStarted()
        {
            enableSaveAsVideoControls(false);
        }

        private void onVideoSaverPhaseUpdated(int phase)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Send, new Action<int>(onVideoSaverPhaseUpdatedImpl), phase);
        }
        private void onVideoSaverPhaseUpdatedImpl(int phase)
        {
            if (phase == VideoSaver.PHASE.START)
            {
                onVideoSaverStarted();
            }

            // Once a cancel is requested, phase messages no longer change the label. CLEANUP keeps
            // the bar where it is and disables Cancel.
            if (_saver != null && _saver.CancelRequested == false)
            {
                int msgId = PhaseMessage.toStringCode((VideoSaver.PHASE)phase);
                ProgStepDesc.Content = Singleton<StringTable>.get()[msgId];
                if (phase != VideoSaver.PHASE.CLEANUP)
                {
                    Progress.Value = 0;
                }
                else
                {
                    CancelBtn.IsEnabled = false;
                }
            }
        }

        private void onVideoSaverDurationUpdated(ulong duration, ulong bytes)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Send, new Action<ulong, ulong>(onVideoSaverDurationUpdatedImpl), duration, bytes);
        }
        private void onVideoSaverDurationUpdatedImpl(ulong duration, ulong bytes)
        {
            // Hour         = duration / 3600;              // 초단위의 총 시간을 시간으로 환산
            // Minute       = (duration % 3600) / 60;       // 나머지 값을 60으로 나눈뒤 몫을 구함
            // Second       = (duration % 3600) % 60;       // 나머지 값을 60으로 나눈 나머지 값
            ulong hour = duration / 3600UL;
            // E.g. 3725 seconds gives 1 hour with 125 left, so 2 minutes and 5 seconds:
            // '01:02:05'. 5,242,880 bytes gives 5.00, padded to width 7 after two spaces: '
            // 5.00MB'.
            ulong secondSnapshot = duration % 3600UL;
            ulong minute = secondSnapshot / 60UL;
            ulong second = secondSnapshot % 60UL;

            // MB 단위로 환산
            double mgb = bytes.toFloat64() / (1024.0 * 1024.0);

            StringBuilder durationSb = new StringBuilder();
            durationSb.AppendFormat("{0:D02}:{1:D02}:{2:D02}", hour, minute, second);

            durationSb.AppendFormat("  {0,7:F02}MB", mgb);

            ProgDurationDesc.Content = durationSb.ToString();
        }

        private void onVideoSaverProgressUpdated(int step, int percent)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Send, new Action<int, int>(onVideoSaverProgressUpdatedImpl), step, percent);
        }
        private void onVideoSaverProgressUpdatedImpl(int step, int percent)
        {
            int msgId = PhaseMessage.toStringCode((VideoSaver.PHASE)step);
            ProgStepDesc.Content = Singleton<StringTable>.get()[msgId];
            Progress.Value = percent;
        }

        private void onVideoSaverDone()
        {
            // On success, a STORAGE_LIMIT stop still shows its reason alert before the optional
            // completion dialog, and progress is reset whether or not that dialog is shown.
            enableSaveAsVideoControls(true);

            if (_saver != null)
            {
                if (_saver.Result == true)
                {
                    if (_saver.Reason == SAVE_VIDEO_STOP_REASON.STORAGE_LIMIT)
                    {
                        showAlertDialog(SAVE_VIDEO_STOP_REASON_EXTENSION.toStringCode((SAVE_VIDEO_STOP_REASON)_saver.Reason)).ShowDialog();
                    }

                    if (Singleton<Preference>.get().ClipCopy.PopUpMessageOnComplete == true)
                    {
                        showCompletionDialog(path: _saver.Option.Path, hdrStrId: 200).ShowDialog();
                    }

                    resetProgress();
                }
                else
                {
                    var errCode = _saver.Error;
                    var msgId = ErrorMessage.toStringCode((VideoSaver.ERROR)errCode);
                    var msgIdSkipped = msgId;

                    // The label gets the detailed message only when details are on and not routed
                    // to the alert box; otherwise it gets 177 or 178, depending on whether the
                    // error is -1. The alert, when enabled, always shows the detailed message.
                    if (Singleton<Preference>.get().ClipCopy.DisplayErrorDetail == false || 
                        Singleton<Preference>.get().ClipCopy.DisplayErrorDetailOnAlertBox == true)
                    {
                        msgId = (errCode == -1) ? 177 : 178;
                    }
                    ProgStepDesc.Content = Singleton<StringTable>.get()[msgId];

                    if (Singleton<Preference>.get().ClipCopy.DisplayErrorDetailOnAlertBox == true)
                    {
                        showAlertDialog(msgIdSkipped).ShowDialog();
                    }
                }
            }
        }

        public bool SaveAsVideoInProgress
        {
            get
            {
                return _saver?.Running ?? false;
            }
        }

        public bool SaveAsVideoPaused
        {
            get
            {
                return _saver?.Paused ?? false;
            }
        }
        #endregion
        #endregion

        #region extension
        /// <summary>
        /// Row indices of MainGrid. They must follow the row order in the XAML, since the fold
        /// methods and the Display getters index RowDefinitions with them.
        /// </summary>
        protected struct MAIN_GRID_ROWS
        {
            public const int SCOPE = 0;
            public const int PASSWORD = 1;
            public const int TARGET_FILE = 2;
            public const int CAMERAS_TREE = 3;
            public const int DATA_INCLUSION = 4;
            public const int SPLIT_CLIP_FILE = 5;
            public const int EXPIRATION = 6;
        }

        /// <summary>
        /// Row indices of WholeGrid, the window's outer grid; FEATURE_SELECTION, COMMON and
        /// SAVE_VIDEO are the ones read here.
        /// </summary>
        protected struct WHOLE_GRID_ROWS
        {
            public const int HEADER = 0;
            public const int FEATURE_SELECTION = 1;
            public const int COMMON = 2;
            public const int SAVE_VIDEO = 3;
            public const int PROGRESS_AND_CONTROL = 4;
        }

        /// <summary>
        /// Row indices inside GridExpiration; only WARNING is read, to get the warning height.
        /// </summary>
        protected struct EXPIRATION_GRID_ROWS
        {
            public const int LABEL = 0;
            public const int DATE = 1;
            public const int WARNING = 2;
        }

        protected struct RANGE_BASED
        {
            /// <summary>
            /// Parses value into the range from min to max: null, empty, whitespace or non-numeric
            /// text gives min. E.g. with min 1 and max 100, '250' becomes 100, '-5' becomes 1 and
            /// 'x' becomes 1. TryParse avoids the exception path used in onTextBoxLostFocus.
            /// </summary>
            public static int validate(string value, int min, int max)
            {
                int res = 0;

                if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value))
                {
                    res = min;
                }
                else if (Int32.TryParse(value, out res) == false)
                {
                    res = min;
                }
                else
                {
                    res = (res < min) ? min : res;
                    res = (res > max) ? max : res;
                }
                
                return res;
            }
        }
        #endregion
    }
}

/*
 * Runs a playlist preview dialog: it plays the timeline's pictures and videos while the user edits
 * playback and lighting-filter settings (interval, slide effect, loop, filter color, brightness,
 * mask shape, mask mode and mask rectangle). Playback is driven from TargetRenderCommand: each
 * render tick goes through OnTargetRendering to OnTimerPlaylist, which finishes a pending
 * StartItem, services a seek requested through _reqSeek by rebuilding the position with PlayStart,
 * or advances the current item with OnTimerForPlaying. Seek positions are milliseconds laid end to
 * end across the playlist by UpdateSeekOffset, while the slider works in seconds. The constructor
 * loads the settings and snapshots them into _prevInfo and _prevLocation; OK overwrites that
 * snapshot, Cancel reloads it, and UpdatePlaylistSetting copies it out only after OK. Mask
 * rectangle text boxes are validated by CheckAcceptable and reported through INotifyDataErrorInfo.
 */
using ContentsManagementApp;
using ContentsManagementApp.Common;
using ContentsManagementApp.Model;
using Prism.Commands;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ContentsManagementApp.ViewModel
{
    /// <summary>
    /// Validation state is kept as a list of failing property names rather than per-property
    /// messages, so every invalid box reports the same single error text.
    /// </summary>
    public class PreviewViewModel : DialogViewModelBase, INotifyDataErrorInfo
    {
        #region Open/Close
        /// <summary>
        /// The two player states; PlayButtonClicked toggles between them and OnTimerPlaylist only
        /// advances items while in Play.
        /// </summary>
        public enum PlayStat
        {
            Play,
            Pause,
        };

		// ButtonCommand
		public DelegateCommand PlayClickCommand { get; private set; }
		public DelegateCommand NextClickCommand { get; private set; }
		public DelegateCommand PrevClickCommand { get; private set; }
		public DelegateCommand ApplyIntervalCommand { get; private set; }
		public DelegateCommand FilterLocationResetCommand { get; private set; }
		public DelegateCommand SeekSliderDragStart { get; private set; }
		public DelegateCommand SeekSliderDragComplete { get; private set; }
		public DelegateCommand TargetRenderCommand { get; private set; }
		public DelegateCommand<object> ColorListClickCommand { get; private set; }
		public DelegateCommand<string> DecButtonCommand { get; private set; }
		public DelegateCommand<string> IncButtonCommand { get; private set; }
		public DelegateCommand OkButtonClickCommand { get; private set; }
		public DelegateCommand CancelButtonClickCommand { get; private set; }

		/// <summary>
		/// Raised by both the OK and Cancel handlers, after the settings have been committed or
		/// restored, so a listener sees consistent state when it closes the dialog.
		/// </summary>
		public event EventHandler CloseSettingDialogEvent;

		/// <summary>
		/// Names of properties whose current text is invalid; AddError keeps each name at most
		/// once, so HasErrors is simply whether the list is non-empty.
		/// </summary>
		List<string> errorProperty = new List<string>();

		#region INotifyDataErrorInfo members
		public bool HasErrors => errorProperty.Count > 0;

		/// <summary>
		/// ErrorsChanged is raised only when the name is newly added, so repeated invalid
		/// keystrokes in the same box do not re-raise it.
		/// </summary>
		void AddError(string propertyName)
		{
			if(!errorProperty.Contains(propertyName))
			{
				errorProperty.Add(propertyName);
				this.ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
			}
		}
		/// <summary>
		/// RemoveAll returns how many entries were removed; the event fires only when the property
		/// actually was in error.
		/// </summary>
		void RemoveError(string propertyName)
		{
			if(errorProperty.RemoveAll((x) => (x == propertyName)) > 0)
			{
				this.ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
			}
		}

		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

		/// <summary>
		/// Returns null both for a property without an error and for a null or empty name, so
		/// object-level errors are never reported.
		/// </summary>
		public IEnumerable GetErrors(string propertyName)
		{
			if(string.IsNullOrEmpty(propertyName) || !errorProperty.Contains(propertyName))
			{
				return null;
			}

			return "Invalid value";
		}
		#endregion

		/// <summary>
		/// Decides whether typed text may be stored at all: false rejects the text outright, true
		/// stores it, and the error list says whether the stored text is in range. Empty text is
		/// accepted but flagged. Non-integers, "00", "-0", leading zeros or a plus sign ("07",
		/// "+7"), values above max and "0" when min is positive are rejected. Other numbers are
		/// accepted; those below min (including negatives) are flagged. Example with min 50, max
		/// 1920: "5" is accepted with an error, "50" clears it, "2000" is rejected.
		/// </summary>
		bool CheckAcceptable(string newValue, int minValue, int maxValue, out int retValue, [CallerMemberName]string propertyName = null)
		{
			// Starts below the range so the caller's range check fails and no number is pushed
			// when the text is empty.
			retValue = minValue - 1;
			if(string.IsNullOrEmpty(newValue))
			{
				AddError(propertyName);
				return true;
			}

			if(!int.TryParse(newValue, out retValue))
			{
				return false;
			}

			// TryParse gives 0 for "00" or "-0"; only a lone "0" may stand for zero.
			if(retValue == 0 && newValue.Length > 1)
			{
				return false;
			}
			if(retValue > 0)
			{
				// The first character of a positive number must be a digit 1–9, which rules out
				// leading zeros and a sign, e.g. "012" or "+12".
				if(newValue[0] < '1' || newValue[0] > '9')
				{
					return false;
				}
			}

			if(retValue > maxValue)
			{
				return false;
			}

			// For width and height, whose minimum is positive, a typed "0" can never grow into a
			// valid value by appending digits, so it is refused; X and Y use min 0 and accept it.
			if(minValue > 0 && retValue == 0)
			{
				return false;
			}

			// Reaching here, the value is at most max and not a disallowed zero, so only the lower
			// bound can still fail, e.g. a negative number.
			if(minValue <= retValue && retValue <= maxValue)
			{
				RemoveError(propertyName);
			}
			else
			{
				AddError(propertyName);
			}
			return true;
		}
		#endregion

		#region Playlist Setting
		public int DeviceWidth => _resolution.Width;

		public int DeviceHeight => _resolution.Height;

		/// <summary>
		/// Width and height range from the resolution's minimum filter size up to the full device
		/// dimension; X and Y range from 0 to the resolution's maximum offsets. Both the text
		/// validation and the increment and decrement buttons use these limits.
		/// </summary>
		public int FilterWidthMin => _resolution.MinFilterSize;

		public int FilterWidthMax => _resolution.Width;

		public int FilterHeightMin => _resolution.MinFilterSize;

		public int FilterHeightMax => _resolution.Height;

		public int FilterXMax => _resolution.MaxFilterX;

		public int FilterYMax => _resolution.MaxFilterY;

		public bool IsPreview => true;

        int intervalTime;
		/// <summary>
		/// Values outside 1–60 seconds are ignored and the old value is kept. The new interval
		/// reaches the picture player only when OnUpdateIntervalTime runs, through
		/// ApplyIntervalCommand or LoadPlaylistInfo.
		/// </summary>
		public int IntervalTime
        {
            get => intervalTime;
            set
            {
                if (1 <= value && value <= 60)
                {
                    SetProperty(ref intervalTime, value);
                }
            }
        }

        /// <summary>
        /// A new array of localized strings is built on each access. Position matters, not the
        /// resource key: index 0 means no transition, the last index means random, and any index in
        /// between is used directly as TransitionPattern in OnTimerForPlaying.
        /// </summary>
        public string[] SlideEffect_List
        {
            get
            {
                return new string[]
                {
                    App.LoadString("PLAYLIST_SETTING_DIALOG_EFFECT_NONE"),
                    App.LoadString("PLAYLIST_SETTING_DIALOG_EFFECT_EFFECT1"),
                    App.LoadString("PLAYLIST_SETTING_DIALOG_EFFECT_EFFECT3"),
                    App.LoadString("PLAYLIST_SETTING_DIALOG_EFFECT_EFFECT2"),
                    App.LoadString("PLAYLIST_SETTING_DIALOG_EFFECT_EFFECT4"),
                    App.LoadString("PLAYLIST_SETTING_DIALOG_EFFECT_EFFECT5"),
                    App.LoadString("PLAYLIST_SETTING_DIALOG_EFFECT_RANDOM1"),
                };
            }
        }

        int _slideEffect_SelectedIndex;
        public int SlideEffect_SelectedIndex
        {
            get => _slideEffect_SelectedIndex;
            set => SetProperty(ref _slideEffect_SelectedIndex, value);
        }

        bool _repeat_IsChecked;
        public bool Repeat_IsChecked
        {
            get => _repeat_IsChecked;
            set => SetProperty(ref _repeat_IsChecked, value);
        }

        bool _lightingEffect_IsChecked;
        /// <summary>
        /// ShaderFilterColor and ShaderLightness read this flag in their getters, so they are
        /// re-notified. The mask is rebuilt because both mask-selection checks also depend on the
        /// flag. Turning the effect off with preset location editing enabled first resyncs the text
        /// boxes from the numbers.
        /// </summary>
        public bool LightingEffect_IsChecked
        {
            get => _lightingEffect_IsChecked;
            set
            {
                if (SetProperty(ref _lightingEffect_IsChecked, value))
                {
                    OnPropertyChanged(nameof(ShaderFilterColor));
                    OnPropertyChanged(nameof(ShaderLightness));
                    if (IsPresetLocationEnable && !value)
                    {
                        UpdateFilterText();
                    }
                    UpdateMaskImage();
                }
            }
        }

        public FilterColor[] Color_List => FilterColor.Table;

        int color_SelectedIndex;
        /// <summary>
        /// A negative index shows white and skips the rest. The custom entry is reapplied even when
        /// the index is unchanged, so a newly picked custom color shows up although the same item
        /// stays selected. For the custom entry only R, G and B are replaced; alpha comes from the
        /// table entry.
        /// </summary>
        public int Color_SelectedIndex
        {
            get => color_SelectedIndex;
            set
            {
                bool update = SetProperty(ref color_SelectedIndex, value);

                if (value < 0)
                {
                    ShaderFilterColor = Colors.White;
                    LabelColor = Brushes.White;
                    return;
                }

                FilterColor sel = FilterColor.Table[value];
                if (update || sel.IsCustom)
                {
                    Color c = sel.Value;
                    if (sel.IsCustom)
                    {
                        c.R = _customColorR;
                        c.G = _customColorG;
                        c.B = _customColorB;
                    }
                    ShaderFilterColor = c;
                    LabelColor = new SolidColorBrush(c);
                }
            }
        }

        /// <summary>
        /// Custom color components, filled from the saved settings and from the color dialog. They
        /// are kept while another color is selected, so SavePlaylistInfo always writes them back.
        /// </summary>
        byte _customColorR { get; set; }
        byte _customColorG { get; set; }
        byte _customColorB { get; set; }

        Brush labelColor;
        public Brush LabelColor
        {
            get => labelColor;
            set => SetProperty(ref labelColor, value);
        }

        public Color ShaderFilterColor
        {
            // When the lighting effect is off the shader gets white, but the stored color is kept
            // for when it is turned back on.
            get => _lightingEffect_IsChecked ? _shaderFilterColor : Colors.White;
            set => SetProperty(ref _shaderFilterColor, value);
        }


        int brightness;
        /// <summary>
        /// Only 0–100 is taken; other values are ignored. The percentage becomes the shader's
        /// lightness as a fraction, e.g. 75 → 0.75.
        /// </summary>
        public int Brightness
        {
            get => brightness;
            set
            {
                if (0 <= value && value <= 100)
                {
                    SetProperty(ref brightness, value);
                    ShaderLightness = value / 100.0;
                }
            }
        }

        public double ShaderLightness
        {
            // Full lightness (1.0) while the lighting effect is off, regardless of Brightness.
            get => _lightingEffect_IsChecked ? _shaderLightness : 1.0;
            set => SetProperty(ref _shaderLightness, value);
        }


        /// <summary>
        /// Layout relied on by the selection checks below: index 0 is the "none" entry, then the
        /// preset filters, then the project's custom filters.
        /// </summary>
        public List<FilterBase> Filter_List { get; set; }

        /// <summary>
        /// On a change, location editing is enabled only for preset shapes, the four preview
        /// swatches are swapped, and the mask is rebuilt.
        /// </summary>
        public int Filter_SelectedIndex
        {
            get => _filter_SelectedIndex;
            set
            {
                if (SetProperty(ref _filter_SelectedIndex, value))
                {
                    IsPresetLocationEnable = IsPresetMaskSelected;
                    SetFilterImage();
                    UpdateMaskImage();
                }
            }
        }

        EffectMode _effect_MaskMode;
        /// <summary>
        /// UpdateMaskMode runs even when the mode did not change, because the SetProperty result is
        /// not checked.
        /// </summary>
        public EffectMode Effect_MaskMode
        {
            get => _effect_MaskMode;
            set
            {
                SetProperty(ref _effect_MaskMode, value);
                UpdateMaskMode();
            }
        }

        BitmapImage defaultImage;
        BitmapImage vignetteImageSource;
        BitmapImage reverseVignetteImageSource;
        BitmapImage highlightImageSource;
        BitmapImage reverseHighlightImageSource;

        /// <summary>
        /// Swatches for the selected filter in its four display variants; SetFilterImage falls back
        /// to the default sample image for any the filter lacks.
        /// </summary>
        public BitmapImage VignetteImageSource
        {
            get => vignetteImageSource;
            set => SetProperty(ref vignetteImageSource, value);
        }
        public BitmapImage ReverseVignetteImageSource
        {
            get => reverseVignetteImageSource;
            set => SetProperty(ref reverseVignetteImageSource, value);
        }
        public BitmapImage HighlightImageSource
        {
            get => highlightImageSource;
            set => SetProperty(ref highlightImageSource, value);
        }
        public BitmapImage ReverseHighlightImageSource
        {
            get => reverseHighlightImageSource;
            set => SetProperty(ref reverseHighlightImageSource, value);
        }

        bool _isPresetLocationEnable;
        /// <summary>
        /// When location editing is switched off, the four text boxes are rewritten from the stored
        /// numbers, replacing any half-typed or invalid text.
        /// </summary>
        public bool IsPresetLocationEnable
        {
            get => _isPresetLocationEnable;
            set
            {
                if (SetProperty(ref _isPresetLocationEnable, value))
                {
                    if (!value)
                    {
                        UpdateFilterText();
                    }
                }
            }
        }

        /// <summary>
        /// Set while a text setter pushes its parsed number into the matching int property, so the
        /// int setter does not write text back into the property that is still being set.
        /// </summary>
        bool _internalUpdate;

        /// <summary>
        /// Changes made by buttons, loading or reset also refresh the text box. No range check is
        /// done here; callers keep the value within the limits.
        /// </summary>
        public int FilterWidth
        {
            get => _filterWidth;
            set
            {
                if (SetProperty(ref _filterWidth, value))
                {
                    if (!_internalUpdate)
                    {
                        FilterWidthText = _filterWidth.ToString();
                    }
                }
            }
        }

        public int FilterHeight
        {
            get => _filterHeight;
            set
            {
                if (SetProperty(ref _filterHeight, value))
                {
                    if (!_internalUpdate)
                    {
                        FilterHeightText = _filterHeight.ToString();
                    }
                }
            }
        }

        public int FilterX
        {
            get => _filterX;
            set
            {
                if (SetProperty(ref _filterX, value))
                {
                    if (!_internalUpdate)
                    {
                        FilterXText = _filterX.ToString();
                    }
                }
            }
        }

        public int FilterY
        {
            get => _filterY;
            set
            {
                if (SetProperty(ref _filterY, value))
                {
                    if (!_internalUpdate)
                    {
                        FilterYText = _filterY.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Each assignment goes through the validating text setter, so stale error flags for
        /// in-range values are cleared as well.
        /// </summary>
        void UpdateFilterText()
        {
            FilterWidthText = _filterWidth.ToString();
            FilterHeightText = _filterHeight.ToString();
            FilterXText = _filterX.ToString();
            FilterYText = _filterY.ToString();
        }

        string _filterWidthText;
        /// <summary>
        /// Rejected text is not stored. Accepted text is stored, but the number only follows while
        /// in range, so FilterWidth keeps its last valid value during intermediate input. Example
        /// with min 50: typing "5" on the way to "500" stores the text with an error and leaves
        /// FilterWidth unchanged; "50" then sets FilterWidth to 50.
        /// </summary>
        public string FilterWidthText
        {
            get => _filterWidthText;
            set
            {
                if (!CheckAcceptable(value, FilterWidthMin, FilterWidthMax, out var retValue))
                {
                    return;
                }

                if (SetProperty(ref _filterWidthText, value))
                {
                    if (FilterWidthMin <= retValue && retValue <= FilterWidthMax)
                    {
                        _internalUpdate = true;
                        FilterWidth = retValue;
                        _internalUpdate = false;
                    }
                }
            }
        }

        string _filterHeightText;
        /// <summary>
        /// Same flow as FilterWidthText, using the height limits.
        /// </summary>
        public string FilterHeightText
        {
            get => _filterHeightText;
            set
            {
                if (!CheckAcceptable(value, FilterHeightMin, FilterHeightMax, out var retValue))
                {
                    return;
                }

                if (SetProperty(ref _filterHeightText, value))
                {
                    if (FilterHeightMin <= retValue && retValue <= FilterHeightMax)
                    {
                        _internalUpdate = true;
                        FilterHeight = retValue;
                        _internalUpdate = false;
                    }
                }
            }
        }

        string _filterXText;
        /// <summary>
        /// Same flow as FilterWidthText, but the lower bound is 0, so "0" is accepted and applied.
        /// </summary>
        public string FilterXText
        {
            get => _filterXText;
            set
            {
                if (!CheckAcceptable(value, 0, FilterXMax, out var retValue))
                {
                    return;
                }

                if (SetProperty(ref _filterXText, value))
                {
                    if(0 <= retValue && retValue <= FilterXMax)
                    {
                        _internalUpdate = true;
                        FilterX = retValue;
                        _internalUpdate = false;
                    }
                }
            }
        }

        string _filterYText;
        /// <summary>
        /// Same flow as FilterXText, using the Y limit.
        /// </summary>
        public string FilterYText
        {
            get => _filterYText;
            set
            {
                if (!CheckAcceptable(value, 0, FilterYMax, out var retValue))
                {
                    return;
                }

                if (SetProperty(ref _filterYText, value))
                {
                    if(0 <= retValue && retValue <= FilterYMax)
                    {
                        _internalUpdate = true;
                        FilterY = retValue;
                        _internalUpdate = false;
                    }
                }
            }
        }

        MediaPlayer _curVideo;
        /// <summary>
        /// The video player currently shown; the CurImage setter clears it whenever a picture brush
        /// becomes current, so only one of the two is visible.
        /// </summary>
        public MediaPlayer CurVideo
        {
            get => _curVideo;
            set => SetProperty(ref _curVideo, value);
        }

        Rect _videoRect;
        public Rect VideoRect
        {
            get => _videoRect;
            set => SetProperty(ref _videoRect, value);
        }

        double _volume = 0.5d;
        /// <summary>
        /// Starts at half volume. A change is forwarded to the current player only when there is
        /// one; otherwise only the stored value changes.
        /// </summary>
        public double Volume
        {
            get => _volume;
            set
            {
                if (SetProperty(ref _volume, value) && CurVideo != null)
                {
                    CurVideo.Volume = _volume;
                }
            }
        }

        int _totalSeekSec;
        /// <summary>
        /// Whole seconds from UpdateSeekOffset; integer division truncates, e.g. 22,999 ms → 22.
        /// </summary>
        public int TotalSeekSec
        {
            get => _totalSeekSec;
            set => SetProperty(ref _totalSeekSec, value);
        }

        double _curSeekSec;
        /// <summary>
        /// Slider position in seconds. A change that comes neither from a thumb drag nor from
        /// playback's own updates requests a seek, which OnTimerPlaylist performs on the next
        /// render tick. Prev, Next and looping back to the start also seek this way.
        /// </summary>
        public double CurSeekSec
        {
            get => _curSeekSec;
            set
            {
                if (SetProperty(ref _curSeekSec, value) && !_isSeekThumbDragging && !_isSeekTimeInnerUpdating)
                {
                    _reqSeek = true;
                }
            }
        }
        #endregion

        #region MaskImage
        ImageSource _maskImage;
        /// <summary>
        /// Either the shared MaskImageForRendering buffer or null when no mask applies.
        /// </summary>
        public ImageSource MaskImage
        {
            get => _maskImage;
            set => SetProperty(ref _maskImage, value);
        }
		#endregion

		#region PlayerImage
		ImageBrush _curImage;
        /// <summary>
        /// A non-null picture brush drops the video player.
        /// </summary>
        public ImageBrush CurImage
        {
            get => _curImage;
            set
            {
                SetProperty(ref _curImage, value);
                if (value != null)
                {
                    CurVideo = null;
                }
            }
        }

        ImageBrush _nextImage;
        public ImageBrush NextImage
        {
            get => _nextImage;
            set => SetProperty(ref _nextImage, value);
        }

        int _transitionPattern;
        /// <summary>
        /// OnTimerForPlaying sets this to a value from 1 to 5 before starting a transition.
        /// </summary>
        public int TransitionPattern
        {
            get => _transitionPattern;
            set => SetProperty(ref _transitionPattern, value);
        }

        double _transitionRate;
        public double TransitionRate
        {
            get => _transitionRate;
            set => SetProperty(ref _transitionRate, value);
        }

        bool _secondaryMonitorFlag;
        /// <summary>
        /// Compared by hand instead of using SetProperty, so no PropertyChanged is raised; a real
        /// change starts the monitor transition.
        /// </summary>
        public bool SecondaryMonitorFlag
        {
            get => _secondaryMonitorFlag;
            set
            {
                if(_secondaryMonitorFlag != value)
                {
                    _secondaryMonitorFlag = value;
                    OnMonitorTransition();
                }
            }
        }
		#endregion

		#region SeekBar
		/// <summary>
		/// Device size and filter limits; also used to convert the stored mask location to and from
		/// this resolution.
		/// </summary>
		ProjectorResolution _resolution;

        /// <summary>
        /// Set during a slider thumb drag: user seeks are deferred to OnSeekDragComplete and
        /// playback stops moving the slider.
        /// </summary>
        bool _isSeekThumbDragging = false;
        /// <summary>
        /// Marks slider writes made by playback itself, so the CurSeekSec setter does not mistake
        /// them for a user seek.
        /// </summary>
        bool _isSeekTimeInnerUpdating = false;

        /// <summary>
        /// Pending seek request, consumed on the next render tick by OnTimerPlaylist or set
        /// directly by the drag, play and monitor handlers.
        /// </summary>
        bool _reqSeek = false;

        void OnSeekDragStart()
        {
            _isSeekThumbDragging = true;
        }
        void OnSeekDragComplete()
        {
            _isSeekThumbDragging = false;
            _reqSeek = true;
        }

        /// <summary>
        /// Takes milliseconds and sets the slider in seconds, e.g. 12,500 → 12.5, without
        /// requesting a seek. It does nothing while the thumb is dragged, so playback does not move
        /// the thumb under the user.
        /// </summary>
        void UpdateCurSeekSec(int curTime)
        {
            if (_isSeekThumbDragging)
            {
                return;
            }

            _isSeekTimeInnerUpdating = true;
            CurSeekSec = curTime / 1000.0;
            _isSeekTimeInnerUpdating = false;
        }
        #endregion

        #region Player Control
        PlayStat _playerState = PlayStat.Pause;
        public PlayStat PlayerState { get => _playerState; set => SetProperty(ref _playerState, value); }

        /// <summary>
        /// One item per timeline content, in order. _curItem may be a list item or a wrapper such
        /// as StartItem or TransitionItem, so IndexOf on it can return -1.
        /// </summary>
        List<PreviewItemBase> _playlist = new List<PreviewItemBase>();
        PreviewItemBase _curItem;
        public RenderTargetBitmap VideoImageForRendering { get; private set; }

        Stopwatch _stopwatch = new Stopwatch();
        /// <summary>
        /// Milliseconds since construction; the stopwatch starts in the constructor and is not
        /// reset in this class.
        /// </summary>
        public int CurrentTime => (int)_stopwatch.ElapsedMilliseconds;

        #endregion

        #region MaskImage
        /// <summary>
        /// Device-sized buffer that either UpdateMaskMode (custom masks) or the preset mask
        /// presenter draws into; MaskImage points at it when a mask is shown.
        /// </summary>
        public WriteableBitmap MaskImageForRendering { get; private set; }

        /// <summary>
        /// One path per custom filter, indexed by CustomMaskId. An entry is null when the file did
        /// not exist or failed to load, and such a selection then shows no mask.
        /// </summary>
        string[] _customMaskBinFile;
        GrayImageData _customMaskImage;
        PresetMaskPresenter _presetMaskPresenter;

        /// <summary>
        /// Index 0 is the "none" entry, so presets occupy 1 through the preset count; both checks
        /// are false while the lighting effect is off. Example with 4 presets: indices 1–4 are
        /// presets, index 5 is the first custom filter, and CustomMaskId is 5 − 4 − 1 = 0.
        /// </summary>
        public bool IsPresetMaskSelected => _lightingEffect_IsChecked
                                            && 1 <= _filter_SelectedIndex
                                            && _filter_SelectedIndex <= ProjectDataManager.PresetFilter_List.Count;
        public int PresetMaskShapeId => _filter_SelectedIndex;

        bool IsCustomMaskSelected => _lightingEffect_IsChecked
                                    && _filter_SelectedIndex > ProjectDataManager.PresetFilter_List.Count;
        int CustomMaskId => _filter_SelectedIndex - ProjectDataManager.PresetFilter_List.Count - 1;
        #endregion

        #region new implements for compatibility

        Color _shaderFilterColor = Colors.White;

        double _shaderLightness = 1.0;
        /// <summary>
        /// Starting at -1 means the first valid index set by LoadPlaylistInfo counts as a change
        /// and runs SetFilterImage and UpdateMaskImage.
        /// </summary>
        int _filter_SelectedIndex = -1;

        /// <summary>
        /// -1 makes the first value loaded from the location count as a change, so the text boxes
        /// get filled.
        /// </summary>
        int _filterWidth = -1;
        int _filterHeight = -1;
        int _filterX = -1;
        int _filterY = -1;

        #endregion

        /// <summary>
        /// Snapshot of the committed settings: filled right after loading, overwritten by OK and
        /// reloaded by Cancel. _isSaved records whether OK was pressed.
        /// </summary>
        PlaylistInfo _prevInfo;
        PresetFilterLocation _prevLocation;
        bool _isSaved;

        /// <summary>
        /// Order matters here. The resolution is stored before anything reads the filter limits.
        /// Filter_List and the custom mask paths exist before LoadPlaylistInfo looks up the shape
        /// and builds the mask. The playlist is filled before loading, because applying the
        /// interval can lay out seek offsets.
        /// </summary>
        public PreviewViewModel(ProjectDataManager projectData, ProjectorResolution resolution, PlaylistInfo info, ObservableCollection<TimelineContent> contentsList)
        {
            //Command
            PlayClickCommand = new DelegateCommand(PlayButtonClicked);
            PrevClickCommand = new DelegateCommand(PrevButtonClicked);
            NextClickCommand = new DelegateCommand(NextButtonClicked);

            ApplyIntervalCommand = new DelegateCommand(OnUpdateIntervalTime);
            FilterLocationResetCommand = new DelegateCommand(OnResetMaskPosition);
            SeekSliderDragStart = new DelegateCommand(OnSeekDragStart);
            SeekSliderDragComplete = new DelegateCommand(OnSeekDragComplete);

            TargetRenderCommand = new DelegateCommand(OnTargetRendering);

            ColorListClickCommand = new DelegateCommand<object>(OnColorListClick);
            DecButtonCommand = new DelegateCommand<string>(DecButtonClicked);
            IncButtonCommand = new DelegateCommand<string>(IncButtonClicked);
            OkButtonClickCommand = new DelegateCommand(OkButtonClicked);
            CancelButtonClickCommand = new DelegateCommand(CancelButtonClicked);

            // Init: Misc
            _resolution = resolution;
            defaultImage = App.LoadBitmapImage("pack://application:,,,/Image/Filter/sample.png");
            VideoImageForRendering = new RenderTargetBitmap(1920, 1200, 96, 96, PixelFormats.Pbgra32);
            MaskImageForRendering = new WriteableBitmap(resolution.Width, resolution.Height, 96, 96, PixelFormats.Pbgra32, null);

            // Init: Preset Mask
            Filter_List = new List<FilterBase>();
            // The "none" entry goes first; the index arithmetic of IsPresetMaskSelected and
            // CustomMaskId depends on it.
            Filter_List.Add(new FilterBase("PLAYLIST_SETTING_DIALOG_EFFECT_NONE", EffectShapeKinds.NONE));
            Filter_List.AddRange(ProjectDataManager.PresetFilter_List);
            Filter_List.AddRange(projectData.CustomFilter_List);

            _presetMaskPresenter = new PresetMaskPresenter(resolution.Width, resolution.Height);

            // Init: Custom Mask
            _customMaskBinFile = projectData.CustomFilter_List
                                        .Select(x =>
                                        {
                                            // The binary for each custom filter is looked up in
                                            // one of two project folders, chosen by the filter's
                                            // own flag; a missing file becomes a null entry.
                                            string path = FilterUserShapeData.GetBinaryFileName(x.ExistsInMivolixProjector ? projectData.MivolixProjectorFolder : projectData.TempProjectorFolder, x.CustomID, resolution);
                                            if (!File.Exists(path))
                                            {
                                                return null;
                                            }
                                            return path;
                                        })
                                        .ToArray();

            _customMaskImage = new GrayImageData(resolution.Width, resolution.Height);

            // Init: Playlist
            foreach (var x in contentsList)
            {
                // Videos get their duration converted from seconds to milliseconds; pictures are
                // given no duration here.
                var fullPath = x._registered.GetPreviewContentPathName(projectData);
                if(x.MediaType == MediaInfo.Category.Picture)
                {
                    _playlist.Add(new PictureItem(fullPath, null));
                }
                else
                {
                    _playlist.Add(new VideoItem(fullPath, x.Duration * 1000, null));
                }
            }
            LoadPlaylistInfo(info, null);

            // The snapshot is taken from the state just loaded, so Cancel without any OK returns
            // to the original settings.
            _prevInfo = new PlaylistInfo();
            _prevLocation = new PresetFilterLocation(0, 0, 0, 0);
            SavePlaylistInfo(_prevInfo, _prevLocation);
            _isSaved = false;

            _stopwatch.Start();

            // Called explicitly because OnUpdateIntervalTime lays out offsets only when the
            // picture duration actually changed.
            UpdateSeekOffset();
        }

        /// <summary>
        /// Pauses the current item if playing, drops the references to items, brushes, player and
        /// mask presenter, then runs collect, wait-for-finalizers, collect so objects freed by
        /// finalizers are reclaimed in the second pass. Playback cannot continue afterwards because
        /// the playlist is null.
        /// </summary>
        public void Terminate()
        {
            if(_playerState == PlayStat.Play)
            {
                _curItem?.Pause(this);
            }

            _playlist = null;
            _curItem = null;
            _curImage = null;
            _nextImage = null;
            _curVideo = null;
            _presetMaskPresenter = null;

            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        /// <summary>
        /// Order matters. The lighting flag is set before the shape index because the
        /// mask-selection checks read it. The custom RGB is set before the color index because the
        /// custom entry reads it. An unknown color ID falls back to the first color, and an unknown
        /// shape ID falls back to index 0 ("none").
        /// </summary>
        void LoadPlaylistInfo(PlaylistInfo info, PresetFilterLocation loc)
        {
            IntervalTime = info.Interval;

            SlideEffect_SelectedIndex = info.Effect;
            Repeat_IsChecked = info.IsLoop;
            LightingEffect_IsChecked = info.IsDoFilter;

            _customColorR = (byte)info.Filter.ColorRgb.Red;
            _customColorG = (byte)info.Filter.ColorRgb.Green;
            _customColorB = (byte)info.Filter.ColorRgb.Blue;
            // A not-found ID gives -1, which the setter shows as white before the fallback below
            // selects index 0.
            Color_SelectedIndex = Array.FindIndex(Color_List, x => x.ID == info.Filter.ColorID);
            if (Color_SelectedIndex < 0)
            {
                Color_SelectedIndex = 0;
            }

            Brightness = info.Filter.Brightness;

            Filter_SelectedIndex = Filter_List.FindIndex(x => x.ShapeID == info.Filter.ShapeID);
            if (Filter_SelectedIndex < 0)
            {
                Filter_SelectedIndex = 0;
            }

            Effect_MaskMode = (EffectMode)info.Filter.AlphaPattern;

            // With no location given, the one stored in the settings is converted to this
            // resolution; Cancel passes the snapshot location, which is already in device terms.
            if (loc == null)
            {
                loc = info.Filter.Location.Convert(_resolution);
            }
            FilterWidth = loc.shape_width;
            FilterHeight = loc.shape_height;
            FilterX = loc.shape_rect_x;
            FilterY = loc.shape_rect_y;

            OnUpdateIntervalTime();
        }

        /// <summary>
        /// Inverse of LoadPlaylistInfo, writing into the given objects. It expects both selected
        /// indices to be valid, which LoadPlaylistInfo's fallbacks ensure.
        /// </summary>
        void SavePlaylistInfo(PlaylistInfo info, PresetFilterLocation loc)
        {
            info.Interval = IntervalTime;

            info.Effect = SlideEffect_SelectedIndex;
            info.IsLoop = Repeat_IsChecked;
            info.IsDoFilter = LightingEffect_IsChecked;

            info.Filter.ColorID = Color_List[Color_SelectedIndex].ID;
            info.Filter.ColorRgb.Red = _customColorR;
            info.Filter.ColorRgb.Green = _customColorG;
            info.Filter.ColorRgb.Blue = _customColorB;

            info.Filter.Brightness = Brightness;
            info.Filter.ShapeID = Filter_List[Filter_SelectedIndex].ShapeID;
            info.Filter.AlphaPattern = (int)Effect_MaskMode;

            loc.shape_width = FilterWidth;
            loc.shape_height = FilterHeight;
            loc.shape_rect_x = FilterX;
            loc.shape_rect_y = FilterY;
        }

        void OkButtonClicked()
        {
            SavePlaylistInfo(_prevInfo, _prevLocation);
            _isSaved = true;

            CloseSettingDialogEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only the dialog state is restored; _isSaved is left as it was.
        /// </summary>
        void CancelButtonClicked()
        {
            LoadPlaylistInfo(_prevInfo, _prevLocation);
            CloseSettingDialogEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns false without touching info unless OK was pressed. Otherwise it copies the
        /// snapshot field by field into the caller's objects and converts the location back from
        /// device terms with the resolution.
        /// </summary>
        public bool UpdatePlaylistSetting(PlaylistInfo info)
        {
            if(!_isSaved)
            {
                return false;
            }

            info.Interval = _prevInfo.Interval;

            info.Effect = _prevInfo.Effect;
            info.IsLoop = _prevInfo.IsLoop;
            info.IsDoFilter = _prevInfo.IsDoFilter;

            info.Filter.ColorID = _prevInfo.Filter.ColorID;
            info.Filter.ColorRgb.Red = _prevInfo.Filter.ColorRgb.Red;
            info.Filter.ColorRgb.Green = _prevInfo.Filter.ColorRgb.Green;
            info.Filter.ColorRgb.Blue = _prevInfo.Filter.ColorRgb.Blue;

            info.Filter.Brightness = _prevInfo.Filter.Brightness;
            info.Filter.ShapeID = _prevInfo.Filter.ShapeID;
            info.Filter.AlphaPattern = _prevInfo.Filter.AlphaPattern;

            info.Filter.Location.Update(_resolution, _prevLocation);

            return true;
        }

        void SetFilterImage()
        {
            var filter = Filter_List[Filter_SelectedIndex];
            VignetteImageSource = filter.VignetteImage ?? defaultImage;
            ReverseVignetteImageSource = filter.ReverseVignetteImage ?? defaultImage;
            HighlightImageSource = filter.HighlightImage ?? defaultImage;
            ReverseHighlightImageSource = filter.ReverseHighlightImage ?? defaultImage;
        }

        /// <summary>
        /// Each item's offset is the sum of the SeekDurations before it. Example with durations
        /// 5000, 12000 and 5000: offsets 0, 5000 and 17000, the last end is 22000, and TotalSeekSec
        /// is 22.
        /// </summary>
        void UpdateSeekOffset()
        {
            int offset = 0;
            _playlist.ForEach((x) =>
            {
                x.SeekOffset = offset;
                offset += x.SeekDuration;
            });

            // A wrapper current item is not in the list, so it takes its target's freshly computed
            // offset.
            if (_curItem is IndirectItem indirect)
            {
                _curItem.SeekOffset = indirect.TargetItem.SeekOffset;
            }

            TotalSeekSec = _playlist.Last().SeekEndTime / 1000;

            if (_curItem != null)
            {
                UpdateCurSeekSec(_curItem.SeekPosition);
            }
            else
            {
                UpdateCurSeekSec(TotalSeekSec);
            }
        }

        /// <summary>
        /// A custom mask is reloaded from its binary on every call, written into the shared buffer
        /// and shown. If loading fails, no mask is shown and the path is forgotten. A preset mask
        /// is only flagged for redraw; OnTargetRendering draws it later when the presenter reports
        /// an update.
        /// </summary>
        void UpdateMaskImage()
        {
            if (IsCustomMaskSelected)
            {
                ImageSource src = null;

                string path = _customMaskBinFile[CustomMaskId];
                if(path != null)
                {
                    try
                    {
                        _customMaskImage.LoadBinaryFile(path);
                        UpdateMaskMode();
                        src = MaskImageForRendering;
                    }
                    catch
                    {
                    }
                }

                MaskImage = src;
                if(src == null)
                {
                    // Clearing the path stops the failing file from being read again on later
                    // selections.
                    _customMaskBinFile[CustomMaskId] = null;
                }
            }
            else if (IsPresetMaskSelected)
            {
                _presetMaskPresenter.UpdateRequest = true;
            }
            else
            {
                MaskImage = null;
            }
        }

        /// <summary>
        /// Lock and Unlock bracket the direct write into the bitmap's back buffer, as
        /// WriteableBitmap requires. The gray data is copied according to the current mask mode. A
        /// preset mask is instead re-rendered by the presenter on a later tick.
        /// </summary>
        void UpdateMaskMode()
        {
            if (IsCustomMaskSelected)
            {
                MaskImageForRendering.Lock();
                WriteableMaskImage.CopyImage(MaskImageForRendering, Effect_MaskMode, 0, 0, _customMaskImage.gray, _customMaskImage.width, DeviceWidth, DeviceHeight);
                MaskImageForRendering.Unlock();
            }
            else if (IsPresetMaskSelected)
            {
                _presetMaskPresenter.UpdateRequest = true;
            }
        }

        /// <summary>
        /// While a video is current, a monitor switch goes through a restart. _isMonitorTransition
        /// marks it as pending, and _isSecondaryMonitorMode is forced on until the restarting
        /// StartItem finishes.
        /// </summary>
        bool _isMonitorTransition { get; set; }
        bool _isSecondaryMonitorMode { get; set; }

        /// <summary>
        /// For a video, playback is paused and a seek requested, so PlayStart rebuilds the item in
        /// secondary mode; OnTimerPlaylist applies the final flag once that restart completes.
        /// Other items take the new mode at once.
        /// </summary>
        void OnMonitorTransition()
        {
            if(_curItem is VideoItem)
            {
                _curItem.Pause(this);
                _isMonitorTransition = true;
                _isSecondaryMonitorMode = true;
                _reqSeek = true;
            }
            else
            {
                _isSecondaryMonitorMode = SecondaryMonitorFlag;
            }
        }

        #region Click_Handler
        /// <summary>
        /// The command parameter names the field ("Width", "Height", "X" or "Y"); other strings are
        /// ignored. Each click moves by 1 within the limits. The int setter refreshes the text
        /// through validation, which also clears an error on that box.
        /// </summary>
        void IncButtonClicked(string param)
        {
            if (!string.IsNullOrEmpty(param))
            {
                if (param == "Width")
                {
                    if (FilterWidth < FilterWidthMax)
                    {
                        FilterWidth++;
                    }
                }
                else if (param == "Height")
                {
                    if (FilterHeight < FilterHeightMax)
                    {
                        FilterHeight++;
                    }
                }
                else if (param == "X")
                {
                    if (FilterX < FilterXMax)
                    {
                        FilterX++;
                    }
                }
                else if (param == "Y")
                {
                    if (FilterY < FilterYMax)
                    {
                        FilterY++;
                    }
                }
            }
        }

        /// <summary>
        /// Same as IncButtonClicked in the other direction; X and Y stop at 0, width and height at
        /// their minimum.
        /// </summary>
        void DecButtonClicked(string param)
        {
            if (!string.IsNullOrEmpty(param))
            {
                if (param == "Width")
                {
                    if (FilterWidth > FilterWidthMin)
                    {
                        FilterWidth--;
                    }
                }
                else if (param == "Height")
                {
                    if (FilterHeight > FilterHeightMin)
                    {
                        FilterHeight--;
                    }
                }
                else if (param == "X")
                {
                    if (FilterX > 0)
                    {
                        FilterX--;
                    }
                }
                else if (param == "Y")
                {
                    if (FilterY > 0)
                    {
                        FilterY--;
                    }
                }
            }
        }

        /// <summary>
        /// Resuming from Pause has three cases. With no current item (never started, or stopped at
        /// the end without repeat) playback restarts from 0. A video in secondary-monitor mode is
        /// rebuilt through a seek at the slider position. Anything else restarts the current item
        /// through PlayItem, which also preloads its neighbours.
        /// </summary>
        void PlayButtonClicked()
        {
            switch (PlayerState)
            {
                case PlayStat.Play:
                    _curItem?.Pause(this);
                    PlayerState = PlayStat.Pause;
                    break;

                case PlayStat.Pause:
                    PlayerState = PlayStat.Play;

                    if(_curItem == null)
                    {
                        UpdateCurSeekSec(0);
                        PlayStart(0);
                    }
                    else if(_isSecondaryMonitorMode
                            && _curItem is VideoItem)
                    {
                        _reqSeek = true;
                    }
                    else
                    {
                        PlayItem(_curItem);
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns 0 when nothing is current. IndirectItem wrappers are resolved to their target
        /// before the lookup, and for a TransitionItem the index is lowered by one.
        /// </summary>
        int GetCurrentItemIndex()
        {
            int curIndex = 0;
            if (_curItem != null)
            {
                PreviewItemBase srcItem = _curItem;
                if(_curItem is IndirectItem indirect)
                {
                    srcItem = indirect.TargetItem;
                }

                curIndex = _playlist.IndexOf(srcItem);

                if(_curItem is TransitionItem)
                {
                    curIndex--;
                }
            }

            return curIndex;
        }

        /// <summary>
        /// Does nothing with fewer than two items, and wraps from the first item to the last only
        /// when repeat is on. It seeks by setting CurSeekSec; the millisecond offset is divided as
        /// an integer, e.g. 5000 → 5 seconds.
        /// </summary>
        void PrevButtonClicked()
        {
            if (_playlist.Count <= 1)
            {
                return;
            }

            var idx = GetCurrentItemIndex() - 1;
            if (idx < 0)
            {
                if (!Repeat_IsChecked)
                {
                    return;
                }
                idx = _playlist.Count - 1;
            }

            CurSeekSec = _playlist[idx].SeekOffset / 1000;
        }

        /// <summary>
        /// Mirror of PrevButtonClicked, wrapping from the last item to the first only when repeat
        /// is on.
        /// </summary>
        void NextButtonClicked()
        {
            if (_playlist.Count <= 1)
            {
                return;
            }

            var idx = GetCurrentItemIndex() + 1;
            if (idx >= _playlist.Count)
            {
                if (!Repeat_IsChecked)
                {
                    return;
                }
                idx = 0;
            }

            CurSeekSec = _playlist[idx].SeekOffset / 1000;
        }

        void OnUpdateIntervalTime()
        {
            // The interval in seconds becomes the shared picture duration in milliseconds, e.g. 8
            // → 8000; offsets are relaid only when it actually changes.
            int ms = IntervalTime * 1000;
            if (ms != PicturePlayer.Duration)
            {
                PicturePlayer.Duration = ms;
                UpdateSeekOffset();
            }
        }

        /// <summary>
        /// The last color entry is the custom one: it opens the color dialog seeded with the
        /// current custom RGB and the saved custom palette. On OK the RGB is stored and the last
        /// index selected, which reapplies the color even if it was already selected. The palette
        /// is saved even when the dialog is cancelled, and the finally block keeps the app's dialog
        /// count balanced.
        /// </summary>
        void OnColorListClick(object obj)
        {
            if (!(obj is FilterColor value))
            {
                return;
            }

            if (value == Color_List.Last())
            {
                System.Windows.Forms.ColorDialog dialog = new System.Windows.Forms.ColorDialog();
                dialog.Color = System.Drawing.Color.FromArgb(_customColorR, _customColorG, _customColorB);

                var configData = AppConfigDataManager.GetInstance();
                dialog.CustomColors = configData.configData.colorFilterCustom;
                dialog.FullOpen = true;

                try
                {
                    App.IncDialogCount();
                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        _customColorR = dialog.Color.R;
                        _customColorG = dialog.Color.G;
                        _customColorB = dialog.Color.B;

                        Color_SelectedIndex = Color_List.Length - 1;
                    }

                    configData.configData.colorFilterCustom = dialog.CustomColors;
                    configData.Export();
                }
                finally
                {
                    App.DecDialogCount();
                }
            }
            else
            {
                Color_SelectedIndex = Array.IndexOf(Color_List, value);
            }
        }

        void OnResetMaskPosition()
        {
            // The default size is the same for width and height, so reset always gives a square
            // mask.
            FilterWidth = _resolution.DefFilterSize;
            FilterHeight = _resolution.DefFilterSize;
            FilterX = _resolution.DefFilterX;
            FilterY = _resolution.DefFilterY;
        }
        #endregion
        /// <summary>
        /// Shows an error box, stops playback and closes the dialog with a false result.
        /// </summary>
        void ErrorClose()
        {
            MessageBox.Show("エラーが発生しました。", "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            PlayerState = PlayStat.Pause;
            CloseDialog(false);
        }

        /// <summary>
        /// Starts the item, then prepares its neighbours when it is a list item. Wrappers are not
        /// list items and return early. The next item, wrapping to the first, is preloaded from 0;
        /// a video is released first in secondary mode so its preload starts fresh. The previous
        /// item is released only with three or more items, because with two the previous item is
        /// the one just preloaded.
        /// </summary>
        void PlayItem(PreviewItemBase item)
        {
            _curItem = item;
            _curItem.Start(this);
            
            int idx = _playlist.IndexOf(item);
            if(idx < 0)
            {
                return;
            }

            if(_playlist.Count >= 2)
            {
                int nextIdx = idx + 1;
                if(nextIdx >= _playlist.Count)
                {
                    nextIdx = 0;
                }

                var nextItem = _playlist[nextIdx];
                if(_isSecondaryMonitorMode
                    && nextItem is VideoItem)
                {
                    nextItem.Release();
                }
                nextItem.Preload(0);
            }

            if(_playlist.Count >= 3)
            {
                int prevIdx = idx - 1;
                if(prevIdx < 0)
                {
                    prevIdx = _playlist.Count - 1;
                }

                _playlist[prevIdx].Release();
            }
        }

        /// <summary>
        /// Returns true when it changed the current item or the state, which makes
        /// OnTargetRendering skip the mask presenter for that tick. Animate returning true means
        /// the current item finished. When the next item is not loaded yet it returns false, and
        /// the next tick calls Animate again to retry.
        /// </summary>
        bool OnTimerForPlaying()
        {
            if(_curItem.IsError)
            {
                ErrorClose();
                return true;
            }

            // animate current item
            if (_curItem.Animate(this))
            {
                if(_curItem is TransitionItem transitionItem)
                {
                    PlayItem(transitionItem.TargetItem);
                    return true;
                }

                int curIdx = _playlist.IndexOf(_curItem);
                int nextIdx = curIdx + 1;

                // Past the last item: with repeat on, setting CurSeekSec to 0 (not an internal
                // update) requests a seek to the start on the next tick; otherwise the slider is
                // parked at the end, the item cleared and the player paused.
                if (nextIdx >= _playlist.Count)
                {
                    if (Repeat_IsChecked) {
                        CurSeekSec = 0;
                    }
                    else
                    {
                        UpdateCurSeekSec(_playlist.Last().SeekEndTime);
                        _curItem = null;
                        PlayerState = PlayStat.Pause;
                    }
                    return true;
                }

                var item = _playlist[nextIdx];
                if (item.IsError)
                {
                    ErrorClose();
                    return true;
                }

                if (!item.IsLoaded)
                {
                    return false;
                }

                // Transition
                if(SlideEffect_SelectedIndex > 0
                    && (item is PictureItem)
                    && nextIdx > 0)
                {
                    if(SlideEffect_SelectedIndex < (SlideEffect_List.Length - 1))
                    {
                        TransitionPattern = SlideEffect_SelectedIndex;
                    }
                    else
                    {
                        // Random
                        TransitionPattern = new Random().Next(5) + 1;
                    }
                    PlayItem(new TransitionItem((PictureItem)item));
                }
                else
                {
                    PlayItem(item);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Keeps the current item and the next one (wrapping to the first) and releases every other
        /// item; it does nothing when the current item is not a list item.
        /// </summary>
        void ReleaseResourceAll()
        {
            int curIdx = _playlist.IndexOf(_curItem);
            if(curIdx < 0)
            {
                return;
            }

            int nextIdx = curIdx + 1;
            if (nextIdx >= _playlist.Count)
            {
                nextIdx = 0;
            }

            for(int i = 0 ; i < _playlist.Count ; i++)
            {
                if(i == curIdx || i == nextIdx)
                {
                    continue;
                }
                _playlist[i].Release();
            }
        }

        /// <summary>
        /// Converts a playlist position in milliseconds into a start item and an offset inside it.
        /// The loop subtracts item durations until the remainder falls inside one. That offset is
        /// capped at one second before the item's end, or at 0 for items shorter than a second.
        /// Example with durations 5000 and 12000: position 16,800 leaves 11,800 in the second item,
        /// capped to 11,000. The item is wrapped in a StartItem, which OnTimerPlaylist finishes.
        /// </summary>
        void PlayStart(int posSeek)
        {
            GC.Collect();

            // calc start item & offset
            int remain = posSeek;
            // A seek at or past the end is pulled back to 1 ms before the end, so the loop below
            // finds the last item.
            if (remain >= _playlist.Last().SeekEndTime)
            {
                remain = _playlist.Last().SeekEndTime - 1;
            }

            for (int i = 0; i < _playlist.Count; i++)
            {
                if (remain < _playlist[i].SeekDuration)
                {
                    PreviewItemBase item = _playlist[i];

                    int remainToEndTime = item.SeekDuration - 1000;
                    if(remainToEndTime < 0)
                    {
                        remainToEndTime = 0;
                    }
                    if(remain > remainToEndTime)
                    {
                        remain = remainToEndTime;
                    }

                    // In secondary mode a video is reloaded from scratch: if it is the one on
                    // screen its last frame is shown first, then it is released before the preload
                    // below.
                    if(_isSecondaryMonitorMode
                        && item is VideoItem)
                    {
                        if(item == _curItem)
                        {
                            ((VideoItem)item).ShowLastFrame(this);
                        }
                        item.Release();
                    }

                    item.Preload(remain);

                    _curItem = new StartItem(this, item);

                    break;
                }
                else
                {
                    remain -= _playlist[i].SeekDuration;
                }
            }
        }


        /// <summary>
        /// Handles three cases per tick. A StartItem is awaited until its animation finishes; then
        /// the target plays or shows a still frame depending on the state, other items are released
        /// and a pending monitor switch is completed. Otherwise a pending seek pauses and restarts
        /// through PlayStart. Otherwise, while playing, the slider and the current item are
        /// advanced.
        /// </summary>
        bool OnTimerPlaylist()
        {
            if (_curItem is StartItem startItem)
            {
                if (startItem.Animate(this))
                {
                    var item = startItem.TargetItem;
                    if (item.IsError)
                    {
                        ErrorClose();
                        return true;
                    }

                    switch (PlayerState)
                    {
                        case PlayStat.Play:
                            PlayItem(item);
                            break;

                        case PlayStat.Pause:
                            _curItem = item;
                            if(_isSecondaryMonitorMode
                                && _curItem is VideoItem)
                            {
                                ((VideoItem)_curItem).ShowLastFrame(this);
                            }
                            else
                            {
                                _curItem.ShowFrame(this);
                            }
                            break;
                    }

                    ReleaseResourceAll();

                    if(_isMonitorTransition)
                    {
                        _isMonitorTransition = false;
                        _isSecondaryMonitorMode = SecondaryMonitorFlag;
                    }
                    return true;
                }
            }
            else
            {
                if(_reqSeek)
                {
                    _curItem?.Pause(this);
                    PlayStart((int)(CurSeekSec * 1000));
                    // The flag is cleared after PlayStart so a request is not lost if the slider
                    // changed meanwhile.
                    _reqSeek = false;
                    return true;
                }

                switch (PlayerState)
                {
                    case PlayStat.Pause:
                        break;
                    case PlayStat.Play:
                    {
                        var cur = _curItem.SeekPosition;
                        // Playback only moves the slider forward, so a smaller item position never
                        // drags it back.
                        if (CurSeekSec * 1000 < cur)
                        {
                            UpdateCurSeekSec(cur);
                        }
                        return OnTimerForPlaying();
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Per-frame entry bound to rendering. When playlist handling changed something this frame,
        /// the mask presenter waits for the next tick; otherwise it redraws a requested preset mask
        /// and the view is pointed at the shared buffer.
        /// </summary>
        void OnTargetRendering()
        {
            if (OnTimerPlaylist())
            {
                return;
            }

            if (_presetMaskPresenter.Show(this))
            {
                MaskImage = MaskImageForRendering;
            }
        }

    }
}

/*
 * Backs the playlist settings dialog. SetPlaylistInfo copies a PlaylistInfo into bindable
 * properties: interval, slide effect, repeat, lighting, filter color, brightness, shape, mask mode
 * and filter location. UpdatePlaylistSetting writes most of them back into a PlaylistInfo. The
 * constructor has to run first, because it stores the projector resolution used for location
 * conversion and for the min/max bounds, and it builds the filter list that the index lookups rely
 * on. Color and shape choices are kept as indexes into Color_List and Filter_List, and they drive
 * the derived LabelColor brush and the four preview images.
 */
using ContentsManagementApp.Common;
using ContentsManagementApp.Model;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ContentsManagementApp.ViewModel
{
    public class PlaylistSettingDialogViewModel : DialogViewModelBase
    {
        public ICommand ColorListClickCommand { get; set; }
        public ICommand OkButtonClickCommand { get; private set; }
        public ICommand CancelButtonClickCommand { get; private set; }
        public ICommand ApplyIntervalCommand { get; private set; }
        public ICommand DecButtonCommand { get; private set; }
        public ICommand IncButtonCommand { get; private set; }
        public ICommand FilterLocationResetCommand { get; private set; }

		// ポップアップ呼び出し元では再生をするためプレビューのみ判定を行い、それ以外は何もしない
		public bool IsPreview { get { return false; } }
        public bool IsPresetLocationEnable { get { return false; } }

		int intervalTime = 0;
        public int IntervalTime
        {
            get { return intervalTime; }
            set
            {
                // Values outside 1 to 60 are dropped silently and the field keeps its last
                // accepted value, so it stays at its initial 0 if only out-of-range values arrive.
                if ((1 <= value) && (value <= 60))
                {
                    this.SetProperty(ref intervalTime, value);
                }
            }
        }

		public string[] SlideEffect_List
		{
			get
			{
				// A new array is built on each read. An entry's position is what
				// SlideEffect_SelectedIndex holds and what is stored as PlaylistInfo.Effect, so
				// reordering the entries changes the meaning of saved values.
				return new string[] {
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

		
		int slideEffect_SelectedIndex = 0;
		public int SlideEffect_SelectedIndex
		{
			get { return slideEffect_SelectedIndex; }
			set { SetProperty(ref slideEffect_SelectedIndex, value); }
		}

		bool repeat_IsChecked = false;
		public bool Repeat_IsChecked
		{
			get { return repeat_IsChecked; }
			set { SetProperty(ref repeat_IsChecked, value); }
		}

		bool lightingEffect_IsChecked = false;
		public bool LightingEffect_IsChecked
		{
			get { return lightingEffect_IsChecked; }
			set { SetProperty(ref lightingEffect_IsChecked, value); }
		}


		/// <summary>
		/// ColorListClicked treats the last entry of this table as the custom-color entry, which
		/// opens a color picker.
		/// </summary>
		public FilterColor[] Color_List
		{
			get { return FilterColor.Table; }
		}

		int color_SelectedIndex = -1;
		public int Color_SelectedIndex
		{
			get { return color_SelectedIndex; }
			set
			{
				// A negative index resets the brush to white. Otherwise the brush is rebuilt when
				// the index changed, and always for a custom entry, so new custom RGB values apply
				// even when the same index is set again. An index at or past the table length
				// throws IndexOutOfRangeException.
				bool is_updated = SetProperty(ref color_SelectedIndex, value);
				if (value < 0)
				{
					LabelColor = Brushes.White;
					return;
				}
				var color = Color_List[value];
				if (is_updated || color.IsCustom)
				{
					// Color is a value type, so c is a copy, and overwriting its channels leaves
					// the table entry untouched.
					var c = color.Value;
					if (color.IsCustom)
					{
						c.R = _customColorR;
						c.G = _customColorG;
						c.B = _customColorB;
					}
					LabelColor = new SolidColorBrush(c);
				}
			}
		}
		/// <summary>
		/// The custom channels are loaded by SetPlaylistInfo and by the color picker, and
		/// UpdatePlaylistSetting writes them back whichever color is selected.
		/// </summary>
		byte _customColorR { get; set; }
		byte _customColorG { get; set; }
		byte _customColorB { get; set; }
		
		Brush labelColor;
		public Brush LabelColor
		{
			get { return labelColor; }
			set { SetProperty(ref labelColor, value); }
		}

		int brightness;
		public int Brightness
		{
			get { return brightness; }
			set
			{
				// Values outside 0 to 100 are ignored, as with IntervalTime.
				if ((0 <= value) && (value <= 100))
				{
					SetProperty(ref brightness, value);
				}
			}
		}

		public List<FilterBase> Filter_List { get; set; }

		int filter_SelectedIndex = -1;
		public int Filter_SelectedIndex
		{
			get { return filter_SelectedIndex; }
			set
			{
				// The preview images are refreshed on every assignment, even when the index did
				// not change.
				SetProperty(ref filter_SelectedIndex, value);
				SetFilterImage();
			}
		}

		EffectMode _effect_MaskMode;
		public EffectMode Effect_MaskMode
		{
			get { return _effect_MaskMode; }
			set { SetProperty(ref _effect_MaskMode, value); }
		}

 		#region About Image

		/// <summary>
		/// Shown for any of the four filter images that is null.
		/// </summary>
		BitmapImage defaultImage;
		BitmapImage vignetteImageSource;
		public BitmapImage VignetteImageSource
		{
			get { return vignetteImageSource; }
			set { SetProperty(ref vignetteImageSource, value); }
		}

		BitmapImage reverseVignetteImageSource;
		public BitmapImage ReverseVignetteImageSource
		{
			get { return reverseVignetteImageSource; }
			set { SetProperty(ref reverseVignetteImageSource, value); }
		}

		BitmapImage highlightImageSource;
		public BitmapImage HighlightImageSource
		{
			get { return highlightImageSource; }
			set { SetProperty(ref highlightImageSource, value); }
		}

		BitmapImage reverseHighlightImageSource;
		public BitmapImage ReverseHighlightImageSource
		{
			get { return reverseHighlightImageSource; }
			set { SetProperty(ref reverseHighlightImageSource, value); }
		}

		#endregion  // About Image

		#region About Filter Location

		/// <summary>
		/// These stay -1 until SetPlaylistInfo fills them from the converted location.
		/// </summary>
		int _filterWidth = -1;
		int _filterHeight = -1;
		int _filterX = -1;
		int _filterY = -1;

		private ProjectorResolution _resolution = null;
		/// <summary>
		/// These bounds read the resolution passed to the constructor. If that resolution is null,
		/// each read throws NullReferenceException.
		/// </summary>
		public int FilterWidthMin { get { return _resolution.MinFilterSize; } }
		public int FilterWidthMax { get { return _resolution.Width; } }
		public int FilterHeightMin { get { return _resolution.MinFilterSize; } }
		public int FilterHeightMax { get { return _resolution.Height; } }
		public int FilterXMax { get { return _resolution.MaxFilterX; } }
		public int FilterYMax { get { return _resolution.MaxFilterY; } }

		public int FilterWidth
		{
			get { return _filterWidth; }
			set
			{
				// The text mirror is refreshed only when the number actually changes, so it stays
				// null until a value other than -1 arrives.
				if (SetProperty(ref _filterWidth, value))
				{
						FilterWidthText = _filterWidth.ToString();
				}
			}
		}
			

		public int FilterHeight
		{
			get { return _filterHeight; }
			set
			{
				if (SetProperty(ref _filterHeight, value))
				{
					FilterHeightText = _filterHeight.ToString();
				}
			}
		}

		public int FilterX
		{
			get { return _filterX; }
			set
			{
				if (SetProperty(ref _filterX, value))
				{
					FilterXText = _filterX.ToString();
				}
			}
		}

		public int FilterY
		{
			get { return _filterY; }
			set
			{
				if (SetProperty(ref _filterY, value))
				{
					FilterYText = _filterY.ToString();
				}
			}
		}

		string _filterWidthText = null;
		string _filterHeightText = null;
		string _filterXText = null;
		string _filterYText = null;

		public string FilterWidthText
		{
			get { return _filterWidthText; }
			set { SetProperty(ref _filterWidthText, value); }
		}
		public string FilterHeightText
		{
			get { return _filterHeightText; }
			set { SetProperty(ref _filterHeightText, value); }
		}
		public string FilterXText
		{
			get { return _filterXText; }
			set { SetProperty(ref _filterXText, value); }
		}
		public string FilterYText
		{
			get { return _filterYText; }
			set { SetProperty(ref _filterYText, value); }
		}

		#endregion  // About Filter Location

		public PlaylistSettingDialogViewModel(ProjectDataManager projectData, ProjectorResolution currentResolution)
		{
			ColorListClickCommand = new DelegateCommand<object>(ColorListClicked);
            OkButtonClickCommand = new DelegateCommand(OkButtonClicked);
            CancelButtonClickCommand = new DelegateCommand(CanceledButtonClicked);
            ApplyIntervalCommand = new DelegateCommand<object>(DummyHandler);
            IncButtonCommand = new DelegateCommand<object>(DummyHandler);
            DecButtonCommand = new DelegateCommand<object>(DummyHandler);
            FilterLocationResetCommand = new DelegateCommand<object>(DummyHandler);

			defaultImage = App.LoadBitmapImage("pack://application:,,,/Image/Filter/sample.png");

			this._resolution = currentResolution;

			// Filter_List
			Filter_List = new List<FilterBase>();
			// The no-shape entry comes first, so index 0 is the fallback SetPlaylistInfo uses for
			// an unknown ShapeID. Preset filters follow, then the project's custom filters.
			Filter_List.Add(new FilterBase("PLAYLIST_SETTING_DIALOG_EFFECT_NONE", EffectShapeKinds.NONE));
			Filter_List.AddRange(ProjectDataManager.PresetFilter_List);
			Filter_List.AddRange(projectData.CustomFilter_List);
		}

		void DummyHandler(object param)
        {

        }

		public void SetPlaylistInfo(PlaylistInfo _playlistInfo)
		{
			IntervalTime			= _playlistInfo.Interval;
			SlideEffect_SelectedIndex = _playlistInfo.Effect;
			Repeat_IsChecked		= _playlistInfo.IsLoop;
			LightingEffect_IsChecked= _playlistInfo.IsDoFilter;

			// The custom RGB must be set before Color_SelectedIndex, because selecting the custom
			// entry builds LabelColor from these fields.
			_customColorR = (byte)_playlistInfo.Filter.ColorRgb.Red;
			_customColorG = (byte)_playlistInfo.Filter.ColorRgb.Green;
			_customColorB = (byte)_playlistInfo.Filter.ColorRgb.Blue;

			// An unknown ColorID gives -1, which sets a white brush for a moment before the
			// fallback to the first color replaces it.
			Color_SelectedIndex = Array.FindIndex(Color_List, x => x.ID == _playlistInfo.Filter.ColorID);
			if (Color_SelectedIndex < 0)
			{
				Color_SelectedIndex = 0;
			}
			
			Brightness = _playlistInfo.Filter.Brightness;

			Filter_SelectedIndex = Filter_List.FindIndex(x => x.ShapeID == _playlistInfo.Filter.ShapeID);
			if (Filter_SelectedIndex < 0)
			{
				Filter_SelectedIndex = 0;
			}

			// The cast accepts any integer, including ones that match no EffectMode member.
			Effect_MaskMode = (EffectMode)_playlistInfo.Filter.AlphaPattern;

			// The stored location is converted against the current resolution. Setting the four
			// properties below also refreshes their text mirrors.
			var location = _playlistInfo.Filter.Location.Convert(_resolution);

			FilterWidth = location.shape_width;
			FilterHeight = location.shape_height;
			FilterX = location.shape_rect_x;
			FilterY = location.shape_rect_y;
        }

		/// <summary>
		/// Both selected indexes must be valid here. A value of -1 or an index out of range throws
		/// when Color_List or Filter_List is indexed.
		/// </summary>
		public void UpdatePlaylistSetting(PlaylistInfo _playlistInfo)
        {
            _playlistInfo.Interval				= IntervalTime;
			_playlistInfo.Effect				= SlideEffect_SelectedIndex;
			_playlistInfo.IsLoop				= Repeat_IsChecked;
			_playlistInfo.IsDoFilter			= LightingEffect_IsChecked;
			_playlistInfo.Filter.ColorID		= Color_List[Color_SelectedIndex].ID;
			_playlistInfo.Filter.ColorRgb.Red	= _customColorR;
			_playlistInfo.Filter.ColorRgb.Green	= _customColorG;
			_playlistInfo.Filter.ColorRgb.Blue	= _customColorB;
			_playlistInfo.Filter.Brightness		= Brightness;
			_playlistInfo.Filter.ShapeID		= Filter_List[Filter_SelectedIndex].ShapeID;
			_playlistInfo.Filter.AlphaPattern	= (int)Effect_MaskMode;
		}

		private void ColorListClicked(object obj)
        {
            FilterColor button = obj as FilterColor;
            // Parameters that are not a FilterColor are ignored.
            if (button == null)
			{
                return;
            }

            if (button == Color_List.Last())
			{
                // The picker starts from the current custom RGB and from the custom palette kept
                // in the app configuration.
                var dlg = new System.Windows.Forms.ColorDialog();
                dlg.Color = System.Drawing.Color.FromArgb(_customColorR, _customColorG, _customColorB);
                var configManager = AppConfigDataManager.GetInstance();
				dlg.CustomColors = configManager.configData.colorFilterCustom;
                dlg.FullOpen = true;
                try
                {
                    // IncDialogCount and DecDialogCount are paired through try/finally, so the
                    // counter is restored even if the picker or the export throws.
                    App.IncDialogCount();
                    if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        _customColorR = dlg.Color.R;
                        _customColorG = dlg.Color.G;
                        _customColorB = dlg.Color.B;
                        // Assigning the last index passes the new RGB through the
                        // Color_SelectedIndex setter. That setter rebuilds LabelColor when the
                        // index changes or when the entry is custom.
                        Color_SelectedIndex = Color_List.Length - 1;
                    }
					// The palette is saved and exported whether the picker was confirmed or
					// cancelled.
					configManager.configData.colorFilterCustom = dlg.CustomColors;
					configManager.Export();
                }
                finally
                {
                    App.DecDialogCount();
                }
            }
            else
            {
                // An entry that is not in the table gives -1, which resets LabelColor to white.
                Color_SelectedIndex = Array.IndexOf<FilterColor>(Color_List, button);
            }
		}

		void SetFilterImage()
		{
			// Out-of-range indexes, including the initial -1, leave the current images as they
			// are.
			if (Filter_SelectedIndex < 0 || Filter_SelectedIndex >= Filter_List.Count)
			{
				return;
			}
			FilterBase filter = Filter_List[Filter_SelectedIndex];

			VignetteImageSource = filter.VignetteImage		?? defaultImage;
			ReverseVignetteImageSource = filter.ReverseVignetteImage	?? defaultImage;
			HighlightImageSource = filter.HighlightImage		?? defaultImage;
			ReverseHighlightImageSource = filter.ReverseHighlightImage	?? defaultImage;

		}

       private void OkButtonClicked()
       {

            CloseDialog(true);
       }

        private void CanceledButtonClicked()
        {
            CloseDialog(false);
        }
    }
}

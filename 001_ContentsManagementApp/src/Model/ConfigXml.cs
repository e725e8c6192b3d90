/*
 * Saves the application settings held in AppConfigData to an XML file and reads them back. Export
 * builds a config root from six sections (recent folders, recent projectors, default folders,
 * default values, custom colour filter and window placement), each made by a Make… helper, and
 * passes it to the base class to save. Import loads the root and fills the data from each section
 * through a matching Load… helper. Each Load helper finds its section by element name, so the
 * order of sections in the file does not matter, and a missing section leaves the current values
 * unchanged. Each Make/Load pair must agree on element names and nesting, or a saved file will not
 * read back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace ContentsManagementApp.Model
{
    public class PjInfo
    {
        //! ネットワークプロジェクタの登録id
        public int id;

        //! 表示名
        public string name;

        //! IPアドレス
        public string ipaddress;

        //! プロジェクタ固有情報（本体設定変更を検出するために使用）
        public byte[] uniqueInfo;

        //! プロジェクタがデジタル・サイネージをサポートしているかどうか
        public bool isSignageSupported;

        //! プロジェクタがサイネージモードに入っているかどうか
        public bool isSignageModeOn;

        //! プロジェクタのサイネージモードパネル解像度
        public int PanelWidth;

        //! プロジェクタのサイネージモードパネル解像度
        public int PanelHeight;
    }

    public class ConfigXml : BaseXml
    {
        #region (定数)
        /// <summary>
        /// These strings are the element names stored in existing config files. Renaming one stops
        /// older files from loading that value.
        /// </summary>
        private const string CONFIG_ELEM_NAME = "config";
        private const string RECENT_FOLDER_ELEM_NAME = "recent_folders";
        private const string RECENT_PROJECTORS_ELEM_NAME = "recent_projectors";
        private const string RECENT_PROJECTORS_PROJECTOR_ELEM_NAME = "projector";
        private const string RECENT_PROJECTORS_PROJECTORNAME_ELEM_NAME = "projector_name";
        private const string RECENT_PROJECTORS_PROJECTORIP_ELEM_NAME = "projector_ip";
        private const string RECENT_PROJECTORS_PROJECTORUSERNAME_ELEM_NAME = "projector_username";
        private const string RECENT_PROJECTORS_PROJECTORPASSWORD_ELEM_NAME = "projector_password";
        private const string COLOR_FILTER_CUSTOM_ELEM_NAME = "color_filter_custom";
        private const string COLOR_ELEM_NAME = "color";
        private const string DEFUALT_FOLDER_ELEM_NAME = "default_folders";
        private const string DEFUALT_ELEM_NAME = "default";
        private const string FOLDER_ELEM_NAME = "folder";
        private const string NEW_PROJECT_FOLDER_ELME_NAME = "new_project_folder";
        private const string CONVERT_INPUT_FOLDER_ELEM_NAME = "convert_input_folder";
        private const string CONVERT_OUTPUT_FOLDER_ELEM_NAME = "convert_output_folder";
        private const string CONTENTS_VIDEO_FOLDER_ELEM_NAME = "contents_video_folder";
        private const string CONTENTS_PICTURE_FOLDER_ELEM_NAME = "contents_picture_folder";
        private const string CUSTOM_FILTER_FOLDER_ELEM_NAME = "custom_filter_folder";
        private const string PLAYLIST_CONTENTS_TAB_ELEM_NAME = "playlist_contents_tab";
        private const string WINDOWPLACEMENT_ELEM_NAME = "window_placement";
        private const string WINDOWPLACEMENT_FLAGS_ELEM_NAME = "flags";
        private const string WINDOWPLACEMENT_SHOWCMD_ELEM_NAME = "showCmd";
        private const string WINDOWPLACEMENT_MINPOSITION_ELEM_NAME = "minPosition";
        private const string WINDOWPLACEMENT_MAXPOSITION_ELEM_NAME = "maxPosition";
        private const string WINDOWPLACEMENT_NORMALPOSITION_ELEM_NAME = "normalPosition";
        /// <summary>
        /// The X and Y names are shared by the minPosition and maxPosition blocks. Left, Top, Right
        /// and Bottom belong only to normalPosition.
        /// </summary>
        private const string WINDOWPLACEMENT_X_ELEM_NAME = "X";
        private const string WINDOWPLACEMENT_Y_ELEM_NAME = "Y";
        private const string WINDOWPLACEMENT_LEFT_ELEM_NAME = "Left";
        private const string WINDOWPLACEMENT_TOP_ELEM_NAME = "Top";
        private const string WINDOWPLACEMENT_RIGHT_ELEM_NAME = "Right";
        private const string WINDOWPLACEMENT_BOTTOM_ELEM_NAME = "Bottom";
        private const string NEW_PROJECT_RESOLUTION_ELEM_NAME = "new_project_resolution";
        private const string NEW_PROJECT_TYPE_ELEM_NAME = "new_project_type";
        private const string PREVIEW_VOLUME_ELEM_NAME = "preview_volume";
        #endregion

        /// <summary>
        /// Splits the full path into the folder, the bare name and the extension that the base
        /// class takes. For example, "settings/config.xml" becomes "settings", "config" and ".xml".
        /// </summary>
        public ConfigXml(string configFile) : base(System.IO.Path.GetDirectoryName(configFile), System.IO.Path.GetFileNameWithoutExtension(configFile), System.IO.Path.GetExtension(configFile))
        {
        }

        protected override BaseXml CreateInstance(string folder)
        {
            // Keeps the same file name but places it in another folder. For example, config.xml
            // moved to folder B gives a ConfigXml for B/config.xml.
            return new ConfigXml(System.IO.Path.Combine(folder, System.IO.Path.GetFileName(GetFullPathName())));
        }

        /// <summary>AppConfigDataのXML入出力</summary>
        public void Export(AppConfigData _data)
        {
            // フォルダが必要ならば作る
            CreateFolder();

            // XML文書生成
            XElement conf_root = new XElement(CONFIG_ELEM_NAME);
            // The sections are added in this order. Import reads them by name, so changing the
            // order does not affect loading.
            conf_root.Add(MakeRecentFolderElement(_data.recentFolders));
            conf_root.Add(MakeRecentProjectorElement(_data.recentNetworkProjectorList));
            conf_root.Add(MakeDefaultFolderElement(_data));
            conf_root.Add(MakeDefaultElement(_data));
            conf_root.Add(MakeColorFilterCustom(_data.colorFilterCustom));
            conf_root.Add(MakeWindowPlacementElement(_data));

            // XMLファイル保存 globalConfigXml はアプリ実行上は useCache(-1) にしていることに注意。
            Save(conf_root, InvalidIndex);
        }

        /// <summary>
        /// The recent projector list is not cleared before loading, so loaded entries are added
        /// after whatever the list already holds. Only recentFolders is emptied first.
        /// </summary>
        public void Import(ref AppConfigData _data)
        {
            // XMLファイル読み込み globalConfigXml はアプリ実行上は useCache(-1) にしていることに注意。
            XElement conf_root = Load(InvalidIndex);

            // 最近使ったフォルダは初期化してから読み込む
            _data.recentFolders.Clear();
            // Each step reads its own section from the same root. A missing section in one step
            // does not stop the steps after it.
            LoadRecentFolders(conf_root, ref _data.recentFolders);
            LoadRecentProjectors(conf_root, ref _data.recentNetworkProjectorList);
            LoadDefaultFolder(conf_root, ref _data);
            LoadDefault(conf_root, ref _data);
            LoadColorFilterCustom(conf_root, ref _data.colorFilterCustom);
            LoadWindowPlacement(conf_root, _data);
        }

        private void LoadRecentFolders(XElement _loadElement, ref List<string> _dstFolderList)
        {
            // Only the first recent_folders element is read. Any later element with the same name
            // is ignored.
            XElement elem = _loadElement.Element(RECENT_FOLDER_ELEM_NAME);
            if (elem == null)
            {
                return;
            }
            // Folders are added in file order, which keeps the order written by
            // MakeRecentFolderElement. An empty folder element adds an empty string.
            foreach (XElement folder in elem.Elements(FOLDER_ELEM_NAME))
            {
                if (folder.Value != null)
                {
                    _dstFolderList.Add(folder.Value);
                }
            }
        }
        private XElement MakeRecentFolderElement(List<string> _folders)
        {
            XElement e = new XElement(RECENT_FOLDER_ELEM_NAME);
            // Writes one folder element per list entry, in list order. An empty list still writes
            // an empty recent_folders element.
            foreach (string s in _folders)
            {
                e.Add(new XElement(FOLDER_ELEM_NAME, s));
            }
            return e;
        }

        private void LoadRecentProjectors(XElement _loadElement, ref List<NetworkProjectorInfo> _dstProjectorList)
        {
            XElement elem = _loadElement.Element(RECENT_PROJECTORS_ELEM_NAME);
            if (elem == null)
            {
                return;
            }
            // Each projector element must contain all four child elements, name, IP, user name and
            // password, as MakeRecentProjectorElement writes them.
            foreach (var proj in elem.Elements(RECENT_PROJECTORS_PROJECTOR_ELEM_NAME))
            {
                string name = proj.Element(RECENT_PROJECTORS_PROJECTORNAME_ELEM_NAME).Value;
                string ipaddr = proj.Element(RECENT_PROJECTORS_PROJECTORIP_ELEM_NAME).Value;
                string username = proj.Element(RECENT_PROJECTORS_PROJECTORUSERNAME_ELEM_NAME).Value;
                string password = proj.Element(RECENT_PROJECTORS_PROJECTORPASSWORD_ELEM_NAME).Value;
                // The four values are passed to the constructor in the same order that
                // MakeRecentProjectorElement writes them.
                var projInfo = new NetworkProjectorInfo(name, ipaddr, username, password);
                _dstProjectorList.Add(projInfo);
            }
        }
        private XElement MakeRecentProjectorElement(List<NetworkProjectorInfo> _recentProjectorList)
        {
            XElement e = new XElement(RECENT_PROJECTORS_ELEM_NAME);
            foreach (var info in _recentProjectorList)
            {
                // Each projector becomes one element with four children. LoadRecentProjectors
                // reads these children back by name.
                XElement proj = new XElement(RECENT_PROJECTORS_PROJECTOR_ELEM_NAME);
                proj.Add(new XElement(RECENT_PROJECTORS_PROJECTORNAME_ELEM_NAME, info.ProjectorName));
                proj.Add(new XElement(RECENT_PROJECTORS_PROJECTORIP_ELEM_NAME, info.IpAddress));
                proj.Add(new XElement(RECENT_PROJECTORS_PROJECTORUSERNAME_ELEM_NAME, info.UserName));
                proj.Add(new XElement(RECENT_PROJECTORS_PROJECTORPASSWORD_ELEM_NAME, info.Password));
                e.Add(proj);
            }

            return e;
        }

        /// <summary>
        /// Writes into the caller's existing array by position instead of replacing it, so the
        /// array must have at least as many slots as there are colour elements.
        /// </summary>
        private void LoadColorFilterCustom(XElement _loadElement, ref int[] _dstColorList)
        {
            XElement elem = _loadElement.Element(COLOR_FILTER_CUSTOM_ELEM_NAME);
            if (elem == null)
            {
                return;
            }

            // Colours are matched to slots by position. With three colour elements holding 10, 20
            // and 30, slots 0 to 2 are overwritten and any later slots keep their old values.
            for (int i = 0; i < elem.Elements(COLOR_ELEM_NAME).Count(); i++)
            {
                // The cast takes the element's text. Text that is not an integer makes int.Parse
                // throw, and Import does not catch that exception.
                _dstColorList[i] = int.Parse((string)elem.Elements(COLOR_ELEM_NAME).ElementAt(i));
            }
        }
        private XElement MakeColorFilterCustom(int[] _colors)
        {
            XElement e = new XElement(COLOR_FILTER_CUSTOM_ELEM_NAME);
            // Writes one colour element per array slot, in index order. LoadColorFilterCustom
            // depends on this order to put each value back in the same slot.
            foreach (var color in _colors)
            {
                e.Add(new XElement(COLOR_ELEM_NAME, color));
            }
            return e;
        }

        private void LoadDefaultFolder(XElement _loadElement, ref AppConfigData _data)
        {
            XElement elem = _loadElement.Element(DEFUALT_FOLDER_ELEM_NAME);
            if (elem == null)
            {
                return;
            }
            // Each folder path is read with null as the fallback argument. When the section
            // exists, all six paths are reassigned.
            _data.newProjectFolder = LoadElementString(elem, NEW_PROJECT_FOLDER_ELME_NAME, null);
            _data.convertInputFolder = LoadElementString(elem, CONVERT_INPUT_FOLDER_ELEM_NAME, null);
            _data.convertOutputFolder = LoadElementString(elem, CONVERT_OUTPUT_FOLDER_ELEM_NAME, null);
            _data.contentsVideoFolder = LoadElementString(elem, CONTENTS_VIDEO_FOLDER_ELEM_NAME, null);
            _data.contentsPictureFolder = LoadElementString(elem, CONTENTS_PICTURE_FOLDER_ELEM_NAME, null);
            _data.customFilterFolder = LoadElementString(elem, CUSTOM_FILTER_FOLDER_ELEM_NAME, null);
        }
        /// <summary>
        /// The element order here matches the order of reads in LoadDefaultFolder. Loading looks
        /// each element up by name, so the order is not required.
        /// </summary>
        private XElement MakeDefaultFolderElement(AppConfigData _data)
        {
            XElement e = new XElement(DEFUALT_FOLDER_ELEM_NAME);
            e.Add(new XElement(NEW_PROJECT_FOLDER_ELME_NAME, _data.newProjectFolder));
            e.Add(new XElement(CONVERT_INPUT_FOLDER_ELEM_NAME, _data.convertInputFolder));
            e.Add(new XElement(CONVERT_OUTPUT_FOLDER_ELEM_NAME, _data.convertOutputFolder));
            e.Add(new XElement(CONTENTS_VIDEO_FOLDER_ELEM_NAME, _data.contentsVideoFolder));
            e.Add(new XElement(CONTENTS_PICTURE_FOLDER_ELEM_NAME, _data.contentsPictureFolder));
            e.Add(new XElement(CUSTOM_FILTER_FOLDER_ELEM_NAME, _data.customFilterFolder));
            return e;
        }

        private void LoadDefault(XElement _loadElement, ref AppConfigData _data)
        {
            XElement elem = _loadElement.Element(DEFUALT_ELEM_NAME);
            if (elem == null)
            {
                return;
            }
            // The playlist tab is written as a plain element by MakeDefaultElement and read back
            // here as an integer with 0 as the fallback.
            _data.playlistContentsTab = LoadElementInt(elem, PLAYLIST_CONTENTS_TAB_ELEM_NAME, 0);
            _data.projectorResolution = LoadElementString(elem, NEW_PROJECT_RESOLUTION_ELEM_NAME, ProjectorResolution.DefaultElement);

            // NEW_PROJECT_TYPE_ELEM_NAME読み込み部分で異常値を検知した場合は（別のDLLを利用している際に不整なデータが保存されている可能性があるため）初期化が行われていることに注意
            _data.projectType = AcceptableMovieFormat.MP4_AVI;
            int value = LoadElementInt(elem, NEW_PROJECT_TYPE_ELEM_NAME, 0);
            if (System.Enum.IsDefined(typeof(AcceptableMovieFormat), value))
            {
                _data.projectType = (AcceptableMovieFormat)value;
            }
            // The preview volume is read with 50 as the fallback argument.
            _data.previewVolume = LoadElementInt(elem, PREVIEW_VOLUME_ELEM_NAME, 50);
        }
        private XElement MakeDefaultElement(AppConfigData _data)
        {
            XElement e = new XElement(DEFUALT_ELEM_NAME);
            e.Add(new XElement(PLAYLIST_CONTENTS_TAB_ELEM_NAME, _data.playlistContentsTab));
            AddElement(NEW_PROJECT_RESOLUTION_ELEM_NAME, _data.projectorResolution, e);
            // The project type is stored as its integer value, which LoadDefault reads back and
            // checks with Enum.IsDefined.
            AddElement(NEW_PROJECT_TYPE_ELEM_NAME, (int)_data.projectType, e);
            AddElement(PREVIEW_VOLUME_ELEM_NAME, _data.previewVolume, e);
            return e;
        }

        /// <summary>
        /// Builds flags and showCmd, then minPosition (X, Y), maxPosition (X, Y) and normalPosition
        /// (Left, Top, Right, Bottom). LoadWindowPlacement reads them back in this same nested
        /// layout.
        /// </summary>
        private XElement MakeWindowPlacementElement(AppConfigData _data)
        {
            XElement place = new XElement(WINDOWPLACEMENT_ELEM_NAME);
            place.Add(new XElement(WINDOWPLACEMENT_FLAGS_ELEM_NAME, _data.prevPlacement.flags));
            place.Add(new XElement(WINDOWPLACEMENT_SHOWCMD_ELEM_NAME, _data.prevPlacement.showCmd));
            XElement minposi = new XElement(WINDOWPLACEMENT_MINPOSITION_ELEM_NAME);
            minposi.Add(new XElement(WINDOWPLACEMENT_X_ELEM_NAME, _data.prevPlacement.minPosition.X));
            minposi.Add(new XElement(WINDOWPLACEMENT_Y_ELEM_NAME, _data.prevPlacement.minPosition.Y));
            place.Add(minposi);
            XElement maxposi = new XElement(WINDOWPLACEMENT_MAXPOSITION_ELEM_NAME);
            maxposi.Add(new XElement(WINDOWPLACEMENT_X_ELEM_NAME, _data.prevPlacement.maxPosition.X));
            maxposi.Add(new XElement(WINDOWPLACEMENT_Y_ELEM_NAME, _data.prevPlacement.maxPosition.Y));
            place.Add(maxposi);
            XElement normposi = new XElement(WINDOWPLACEMENT_NORMALPOSITION_ELEM_NAME);
            normposi.Add(new XElement(WINDOWPLACEMENT_LEFT_ELEM_NAME, _data.prevPlacement.normalPosition.Left));
            normposi.Add(new XElement(WINDOWPLACEMENT_TOP_ELEM_NAME, _data.prevPlacement.normalPosition.Top));
            normposi.Add(new XElement(WINDOWPLACEMENT_RIGHT_ELEM_NAME, _data.prevPlacement.normalPosition.Right));
            normposi.Add(new XElement(WINDOWPLACEMENT_BOTTOM_ELEM_NAME, _data.prevPlacement.normalPosition.Bottom));
            place.Add(normposi);
            return place;
        }
        private void LoadWindowPlacement(XElement _loadElement, AppConfigData _data)
        {
            // Cleared first so that every early return below, and any caught exception, leaves the
            // placement marked as not usable.
            _data.isPlacementValid = false;
            try
            {
                XElement place = _loadElement.Element(WINDOWPLACEMENT_ELEM_NAME);
                if (place == null)
                {
                    return;
                }
                // Unlike the other sections, these reads pass no fallback argument. The catch
                // below handles the XmlElementException that a failed read raises.
                _data.prevPlacement.flags = LoadElementInt(place, WINDOWPLACEMENT_FLAGS_ELEM_NAME);
                _data.prevPlacement.showCmd = LoadElementInt(place, WINDOWPLACEMENT_SHOWCMD_ELEM_NAME);
                XElement minposi = place.Element(WINDOWPLACEMENT_MINPOSITION_ELEM_NAME);
                // A missing sub-block stops loading, even though the fields already read stay
                // written into prevPlacement. Only a fully read placement sets the flag to true.
                if (minposi == null)
                {
                    return;
                }
                _data.prevPlacement.minPosition.X = LoadElementInt(minposi, WINDOWPLACEMENT_X_ELEM_NAME);
                _data.prevPlacement.minPosition.Y = LoadElementInt(minposi, WINDOWPLACEMENT_Y_ELEM_NAME);
                XElement maxposi = place.Element(WINDOWPLACEMENT_MAXPOSITION_ELEM_NAME);
                if (maxposi == null)
                {
                    return;
                }
                _data.prevPlacement.maxPosition.X = LoadElementInt(maxposi, WINDOWPLACEMENT_X_ELEM_NAME);
                _data.prevPlacement.maxPosition.Y = LoadElementInt(maxposi, WINDOWPLACEMENT_Y_ELEM_NAME);
                XElement normposi = place.Element(WINDOWPLACEMENT_NORMALPOSITION_ELEM_NAME);
                if (normposi == null)
                {
                    return;
                }
                _data.prevPlacement.normalPosition.Left = LoadElementInt(normposi, WINDOWPLACEMENT_LEFT_ELEM_NAME);
                _data.prevPlacement.normalPosition.Top = LoadElementInt(normposi, WINDOWPLACEMENT_TOP_ELEM_NAME);
                _data.prevPlacement.normalPosition.Right = LoadElementInt(normposi, WINDOWPLACEMENT_RIGHT_ELEM_NAME);
                _data.prevPlacement.normalPosition.Bottom = LoadElementInt(normposi, WINDOWPLACEMENT_BOTTOM_ELEM_NAME);
                // Set only after every field in all three sub-blocks has been read.
                _data.isPlacementValid = true;
            }
            catch (BaseXml.XmlElementException e)
            {
                // The exception is logged and not rethrown, so Import continues and
                // isPlacementValid stays false.
                App.LogException(e);
            }
        }
    }
}

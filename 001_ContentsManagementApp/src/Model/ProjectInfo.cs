/*
 * Describes a project as stored in AutoStart.sfc: version, resolution, movie type, name, root
 * folder and play style file. The Version setter parses a "major.minor" string into two numbers
 * and rejects anything else, and the version checks are built on those numbers. A new instance
 * starts at CurrentVersion with default settings.
 */
using System;

namespace ContentsManagementApp.Model
{
    /// <summary>
    /// バイナリに存在するので値を変えてはならない
    /// </summary>
    public class ProjectInfo
    {
        /// <summary>
        /// 対応するプロジェクトのバージョン
        /// </summary>
        public static string CurrentVersion = "2.0";

        /// <summary>
        /// プロジェクトファイルのバージョン
        /// </summary>
        private string _version;
        /// <summary>
        /// The stored string is rebuilt from the parsed numbers, so "02.05" is kept as "2.5", and
        /// MajorVersion and MinorVersion always match it.
        /// </summary>
        public string Version
        {
            get { return _version; }
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    // Null or blank text, a count of parts other than two (as in "1" or "1.0.0"),
                    // a major below 1, a negative minor or text that is not a number all end in
                    // the ArgumentException below.
                    string[] version = value.Split('.');
                    if (version != null && version.Length == 2)
                    {
                        int major, minor;
                        if (int.TryParse(version[0], out major) && major > 0
                            && int.TryParse(version[1], out minor) && minor >= 0)
                        {
                            MajorVersion = major;
                            MinorVersion = minor;
                            _version = string.Format("{0}.{1}", major, minor);  // 数値化してから文字列化する
                            return;
                        }
                    }
                }

                throw new ArgumentException($"Invalid version string: \"{value}\"");
            }
        }

        /// <summary>
        /// メジャーバージョン番号
        /// </summary>
        public int MajorVersion { get; private set; }

        /// <summary>
        /// マイナーバージョン番号
        /// </summary>
        public int MinorVersion { get; private set; }

        /// <summary>
        /// 対応バージョンか
        /// </summary>
        public bool IsSupportedVersion
        {
            get
            {
                // Accepts 1.0, 1.5 to 1.9 and 2.0; for example 1.3 and 2.1 are not supported.
                if ((MajorVersion == 1 && MinorVersion == 0)
                    || (MajorVersion == 1 && 5 <= MinorVersion && MinorVersion <= 9)
                    || (MajorVersion == 2 && MinorVersion == 0))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// 解像度の問い合わせを行うか
        /// </summary>
        public bool NeedInquiryResolution
        {
            // Only version 1.0 projects lead to a resolution inquiry.
            get { return MajorVersion == 1 && MinorVersion == 0; }
        }

        /// <summary>
        /// プロジェクトの解像度
        /// </summary>
        public ProjectorResolution Resolution { get; set; }

        /// <summary>
        /// 動画一覧情報
        /// </summary>
        public AcceptableMovieInfo MovieType { get; set; }

        /// <summary>
        /// プロジェクト名
        /// </summary>
        public string ProjectName { get; set; }

        /// <summary>
        /// プロジェクトフォルダ名
        /// </summary>
        public string RootDirectory { get; set; }

        /// <summary>
        /// プレイスタイル番号
        /// </summary>
        public string PlayStyle { get; set; }
 
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ProjectInfo()
        {
            // Going through the setter fills MajorVersion 2 and MinorVersion 0 from CurrentVersion
            // "2.0"; if CurrentVersion held an invalid string, construction would throw.
            Version = CurrentVersion;
            Resolution = ProjectorResolution.Default;
            MovieType = AcceptableMovieInfo.OldProject;
            RootDirectory = "MIVOLIX_PROJECTOR";
            PlayStyle = "CONFIG/PlayStyle1.xml";
        }

    }
}

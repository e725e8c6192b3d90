/*
 * Writes and reads a project's AUTOSTART.SFC file, which sits directly in the project root folder.
 * The file holds the version, supported codec, resolution, H.264 optimize flag, project name,
 * playlist root directory and play style. Export maps the ProjectInfo's movie format onto the
 * codec and optimize elements. Import reverses that mapping and treats a project whose
 * MajorVersion is 1 and MinorVersion is 0 as the old project type. Loading, saving and the element
 * helpers come from BaseXml.
 */
using System;
using System.Xml.Linq;

namespace ContentsManagementApp.Model
{
    /// <summary>
    ///     AUTOSTART(.SFC)の入出力を行うクラス
    ///
    ///     <code>
    ///     Public Member functions
    ///         void Export(ProjectInfo)
    ///         ProjectInfo Import()
    ///     </code>
    /// </summary>
    public class AutoStartSfc : BaseXml
    {
        /// <summary>
        /// These are the element names of the file's root and its children, and Export and Import
        /// both rely on these exact names.
        /// </summary>
        private const string XML_ROOT_NAME = "auto_start";
        private const string XML_VERSION_NAME = "version";
        private const string XML_SUPPORT_CODEC_NAME = "support_codec";
        private const string XML_H264_OPTIMIZE_NAME = "do_h264optimize";
        private const string XML_RESOLUTION_NAME = "resolution";
        private const string XML_PROJECT_NAME_NAME = "project_name";
        private const string XML_PLAYLIST_ROOT_DIR_NAME = "playlist_root_dir";
        private const string XML_PLAY_STYLE_NAME = "play_style";
        private const string XML_FILEBASE = "AUTOSTART";

        /// <summary>
        /// Export writes this value to support_codec for the two MP4 formats, and Import compares
        /// the stored text with it after trimming and lower-casing.
        /// </summary>
        private const string SupportCodecH264 = "h.264_h.265";

        /// <summary>
        /// The whole file is read through Import just to return project_name, so this throws
        /// whatever Import throws, such as XmlFileIOException when the file is absent.
        /// </summary>
        public static string LoadProjectName(string projRootFolder)
        {
            var autoStart = new AutoStartSfc(projRootFolder);
            return autoStart.Import().ProjectName;
        }

        /// <summary>
        /// No subfolder is appended to the project root, so the path is
        /// projRootFolder\AUTOSTART.SFC.
        /// </summary>
        public AutoStartSfc(string projRootFolder)
            : base(projRootFolder, XML_FILEBASE, ".SFC")
        {
        }

        protected override BaseXml CreateInstance(string projRootFolder)
        {
            return new AutoStartSfc(projRootFolder);
        }

        public void Export(ProjectInfo info)
        {
            var rootElement = new XElement(XML_ROOT_NAME);
            AddElement(XML_VERSION_NAME, info.Version, rootElement);
            // The format decides three elements. MP4_AVI writes the codec and 0, MP4_only writes
            // the codec and 1, and AVI_only writes no codec and 0. Any other format ID writes none
            // of the three.
            switch (info.MovieType.FormatID)
            {
                case AcceptableMovieFormat.MP4_AVI:
                    AddElement(XML_SUPPORT_CODEC_NAME, SupportCodecH264, rootElement);
                    AddElement(XML_RESOLUTION_NAME, info.Resolution.ElementName, rootElement);
                    AddElement(XML_H264_OPTIMIZE_NAME, "0", rootElement);
                    break;
                case AcceptableMovieFormat.MP4_only:
                    AddElement(XML_SUPPORT_CODEC_NAME, SupportCodecH264, rootElement);
                    AddElement(XML_RESOLUTION_NAME, info.Resolution.ElementName, rootElement);
                    AddElement(XML_H264_OPTIMIZE_NAME, "1", rootElement);
                    break;
                case AcceptableMovieFormat.AVI_only:
                    AddElement(XML_RESOLUTION_NAME, info.Resolution.ElementName, rootElement);
                    AddElement(XML_H264_OPTIMIZE_NAME, "0", rootElement);
                    break;
            }

            AddElement(XML_PROJECT_NAME_NAME, info.ProjectName, rootElement);
            AddElement(XML_PLAYLIST_ROOT_DIR_NAME, info.RootDirectory, rootElement);
            AddElement(XML_PLAY_STYLE_NAME, info.PlayStyle, rootElement);

            Save(rootElement, InvalidIndex);
        }

        public ProjectInfo Import()
        {
            var info = new ProjectInfo();
            var rootElement = Load(InvalidIndex);

            // version is required, so a missing element throws XmlElementException before any
            // other field is read.
            info.Version = LoadElementString(rootElement, XML_VERSION_NAME);


            if (info.MajorVersion == 1 && info.MinorVersion == 0)
            {
                // VER1.0のプロジェクトはAVI専用
                info.MovieType = AcceptableMovieInfo.OldProject;
            }
            else
            {
                var suportCodecH264 = false;
                // support_codec and do_h264optimize are optional: a missing codec leads to
                // AVI_only, and a missing optimize flag counts as 0.
                var supportCodec = LoadElementString(rootElement, XML_SUPPORT_CODEC_NAME, null);
                if (!string.IsNullOrWhiteSpace(supportCodec))
                {
                    // Trimming and lower-casing let text such as " H.264_H.265 " match.
                    suportCodecH264 = SupportCodecH264 == supportCodec.Trim().ToLower();
                }

                var doH264Optimize = LoadElementInt(rootElement, XML_H264_OPTIMIZE_NAME, 0);
                // This reverses Export's table. A codec match with flag 1 gives MP4_only, a codec
                // match with any other flag gives MP4_AVI, and no match gives AVI_only.
                if (suportCodecH264)
                {
                    if (doH264Optimize == 1)
                    {
                        info.MovieType = AcceptableMovieInfo.GetInstance(AcceptableMovieFormat.MP4_only);
                    }
                    else
                    {
                        info.MovieType = AcceptableMovieInfo.GetInstance(AcceptableMovieFormat.MP4_AVI);
                    }
                }
                else
                {
                    info.MovieType = AcceptableMovieInfo.GetInstance(AcceptableMovieFormat.AVI_only);
                }
            }

            // resolution is read with a null default, so a missing element passes null to
            // ProjectorResolution.ParseXML.
            var resoName = LoadElementString(rootElement, XML_RESOLUTION_NAME, null);
            info.Resolution = ProjectorResolution.ParseXML(resoName);

            // These three elements are required and throw XmlElementException when absent.
            info.ProjectName = LoadElementString(rootElement, XML_PROJECT_NAME_NAME);
            info.RootDirectory = LoadElementString(rootElement, XML_PLAYLIST_ROOT_DIR_NAME);
            info.PlayStyle = LoadElementString(rootElement, XML_PLAY_STYLE_NAME);

            return info;
        }
    }
}

/*
 * Decides whether picture and movie files are in a supported format and builds the text shown for
 * them. Extension tests run against the static lists below; picture size is read through
 * ShellFile, and movie stream details come from MJpegConverterCL.MJ_GetAVStreamInfo. CheckFormat
 * runs the checks for one category in a fixed order and returns the ErrorItemIndex of the first
 * one that fails. That result can then be passed to GetAVStreamInfoString, which prints the file's
 * details with an asterisk on the line matching the failed check. The last methods build tooltip
 * texts from App.LoadString resources, picking resource keys by Windows version.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using MJpegConverterCLNs;
using Microsoft.WindowsAPICodePack.Shell;

namespace ContentsManagementApp.Model
{
    public static class ContentsFileFormatCheck
    {
        /// <summary>
        /// Jpeg、Avi変換後解像度最大値
        /// </summary>
        public const int ConvertMaxWidth_AVI = 1280;
        /// <summary>
        /// Together with the width above, this bounds the movie frame size that CheckPictureSize
        /// accepts here: at most 1280 x 800.
        /// </summary>
        public const int ConvertMaxHeight_AVI = 800;

        /// <summary>
        /// Mp4変換後解像度最大値
        /// </summary>
        public const int ConvertMaxWidth_MP4 = 1920;
        public const int ConvertMaxHeight_MP4 = 1200;

        #region+++ フィールド +++

        /// <summary>
        /// Entries are lower case with a leading dot because CheckExtension lower-cases
        /// Path.GetExtension output before looking it up here.
        /// </summary>
        static readonly string[] PictureExtensions = { ".jpg", ".jpeg", ".jpe", ".gif", ".bmp", ".png" };

        /// <summary>
        /// A subset of the picture list, used only by CheckJpegExtension.
        /// </summary>
        static readonly string[] JpegExtensions = { ".jpg", ".jpeg", ".jpe" };
        
        /// <summary>
        /// Movie list returned by GetSupportedExtensions(Movie); it includes ".avi", which the next
        /// list leaves out.
        /// </summary>
        static readonly string[] VideoExtensions = { ".avi", ".mp4", ".mov", ".wmv" };
        
        /// <summary>
        /// Read by CheckConvertVideoExtension, which ConvertFileFormatCheck.CheckFormat uses as its
        /// extension step, so ".avi" files fail that step.
        /// </summary>
        static readonly string[] NeedConvertVideoExtensions = { ".mp4", ".mov", ".wmv" };
        
        /// <summary>
        /// Used by CheckMP4Extension; ".mov" counts as MP4 here while ".wmv" does not.
        /// </summary>
        static readonly string[] MP4VideoExtensions = { ".mp4", ".mov" };

        #endregion

        #region+++ 公開メソッド +++

        /// <summary>
        /// mediaType引数で指定したカテゴリでサポートしているファイルのフォーマットを
        /// string配列で返却
        /// </summary>
        /// <param name="mediaType">Picture/Movieの種別</param>
        /// <returns>指定したカテゴリでサポートしているフォーマットのstring配列(拡張子のみ)</returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public static string[] GetSupportedExtensions(MediaInfo.Category mediaType)
        {
            // Returns the static array itself, not a copy, so callers must not write into it or
            // later checks change; any category other than Picture or Movie throws.
            switch (mediaType)
            {
                case MediaInfo.Category.Picture:
                    return PictureExtensions;
                case MediaInfo.Category.Movie:
                    return VideoExtensions;
                default:
                    // 上記以外は例外のためコードが不正
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Picture is tried before Movie, and the two lists share no extension, so the order only
        /// saves work; for example "clip.MOV" lowers to ".mov" and gives Movie, while an unlisted
        /// extension throws ArgumentOutOfRangeException instead of returning a value.
        /// </summary>
        public static MediaInfo.Category GetMediaTypeOfFile(string filePath)
        {
            if (CheckExtension(MediaInfo.Category.Picture, filePath))
            {
                return MediaInfo.Category.Picture;
            }
            else if (CheckExtension(MediaInfo.Category.Movie, filePath))
            {
                return MediaInfo.Category.Movie;
            }
            else
            {
                throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// extentionsに指定した形式がfilePathと一致するかをtrue/falseで返却する
        /// </summary>
        /// <param name="extensions">フォーマット一覧</param>
        /// <param name="filePath">チェックするファイルのファイルパス</param>
        /// <returns>フォーマットと一致する場合true</returns>
        private static bool CheckExtension(string[] extensions, string filePath)
        {
            // Lower-casing makes the test case-insensitive, so "A.JPG" matches ".jpg"; only the
            // last extension counts, so "a.jpg.txt" gives ".txt".
            var ext = Path.GetExtension(filePath).ToLower();
            return extensions.Contains(ext);
        }

        /// <summary>
        /// mediaTypeとfilePathからファイルフォーマットチェックを行う
        /// </summary>
        /// <param name="mediaType">Picture/Movieの種別</param>
        /// <param name="filePath">チェックするファイルのファイルパス</param>
        /// <returns>filePathのフォーマットがサポートしているフォーマットならtrue</returns>
        public static bool CheckExtension(MediaInfo.Category mediaType, string filePath)
        {
            // Throws through GetSupportedExtensions when the category is neither Picture nor
            // Movie.
            return CheckExtension(GetSupportedExtensions(mediaType), filePath);
        }

        public static bool CheckJpegExtension(string filePath)
        {
            return CheckExtension(JpegExtensions, filePath);
        }

        public static bool CheckMP4Extension(string filePath)
        {
            return CheckExtension(MP4VideoExtensions, filePath);
        }

        public static bool CheckConvertVideoExtension(string filePath)
        {
            return CheckExtension(NeedConvertVideoExtensions, filePath);
        }

        /// <summary>
        /// Same order as GetMediaTypeOfFile, but an unsupported extension returns false here
        /// instead of throwing.
        /// </summary>
        public static bool CheckSupportFileExtension(string filePath)
        {
            if (CheckExtension(MediaInfo.Category.Picture, filePath))
            {
                return true;
            }
            else if (CheckExtension(MediaInfo.Category.Movie, filePath))
            {
                return true;
            }
            return false;
        }

        public static string GetConvertedTmpExtension(string extension)
        {           
            // Appends "tmp" directly to the given extension with no separator, so ".mp4" becomes
            // ".mp4tmp".
            return extension + "tmp";
        }

        /// <summary>
        /// Builds a multi-line report for one file; index is normally the result of CheckFormat,
        /// and Mark appends "*" only to the line whose item equals it, so noError marks no line. A
        /// category other than Picture or Movie falls through the switch and yields only the header
        /// line.
        /// </summary>
        public static string GetAVStreamInfoString(MediaInfo.Category _category, string _contentsPath, ErrorItemIndex index)
        {
            var _avStreamInfo = new StringBuilder();

            _avStreamInfo.AppendLine("[Input file's info]");
            switch (_category)
            {
                case MediaInfo.Category.Picture:
                    _avStreamInfo.AppendFormat("file name: {0}\n", Path.GetFileName(_contentsPath));
                    _avStreamInfo.AppendFormat("file extension: {0}{1}\n", Path.GetExtension(_contentsPath), Mark(index, ErrorItemIndex.stillPictureFileExtension));
                    // The ShellFile is disposed by the using block once both image sizes have been
                    // read.
                    using (var file = ShellFile.FromFilePath(_contentsPath))
                    {
                        var horizontalSize = file.Properties.System.Image.HorizontalSize.Value;
                        var verticalSize = file.Properties.System.Image.VerticalSize.Value;
                        _avStreamInfo.AppendFormat("picture resolution: {0} x {1}{2}\n", horizontalSize, verticalSize, Mark(index, ErrorItemIndex.stillPictureResolution));
                    }
                    break;
                case MediaInfo.Category.Movie:
                    MJpegConverterCL.AVStreamInfo avStreamInfo;
                    var conv = new MJpegConverterCL();
                    // Stream details are read here, separately from CheckMovieFormat, so the file
                    // is probed again each time a report is built.
                    conv.MJ_GetAVStreamInfo(_contentsPath, out avStreamInfo);
                    _avStreamInfo.AppendFormat("file name: {0}\n", Path.GetFileName(_contentsPath));
                    _avStreamInfo.AppendFormat("file extension: {0}{1}\n", Path.GetExtension(_contentsPath), Mark(index, ErrorItemIndex.videoFileExtension));
                    // ContainerSupport is printed as a boolean: it shows True only when the value
                    // is exactly 1.
                    _avStreamInfo.AppendFormat("container support: {0}{1}\n", (avStreamInfo.ContainerSupport == 1), Mark(index, ErrorItemIndex.container));
                    _avStreamInfo.AppendFormat("number of video streams: {0}{1}\n", avStreamInfo.NumOfVideoStream, Mark(index, ErrorItemIndex.numOfVideoStream));
                    _avStreamInfo.AppendFormat("video codec: {0}{1}\n", avStreamInfo.VideoFormat, Mark(index, ErrorItemIndex.videoFormat));
                    _avStreamInfo.AppendFormat("video resolution: {0} x {1}{2}\n", avStreamInfo.VideoWidth, avStreamInfo.VideoHeight, Mark(index, ErrorItemIndex.videoResolution));
                    // GetRate guards against a zero denominator; f3 prints three decimals, so
                    // 30000/1001 shows as 29.970.
                    _avStreamInfo.AppendFormat("frame rate: {0:f3}{1}\n", GetRate(avStreamInfo.VideoFrameRateNumerator, avStreamInfo.VideoFrameRateDenominator), Mark(index, ErrorItemIndex.videoFrameRate));
                    _avStreamInfo.AppendFormat("jpeg type: {0}{1}\n", avStreamInfo.JpegType, Mark(index, ErrorItemIndex.videoJpegType));
                    _avStreamInfo.AppendFormat("jpeg subsampling: {0}{1}\n", avStreamInfo.JpegSubSampling, Mark(index, ErrorItemIndex.videoJpegSubSampling));
                    _avStreamInfo.AppendFormat("number of audio streams: {0}{1}\n", avStreamInfo.NumOfAudioStream, Mark(index, ErrorItemIndex.numOfAudioStream));
                    _avStreamInfo.AppendFormat("audio codec: {0}{1}\n", avStreamInfo.AudioFormat, Mark(index, ErrorItemIndex.audioFormat));
                    _avStreamInfo.AppendFormat("audio channel: {0}{1}\n", avStreamInfo.AudioNumOfChannel, Mark(index, ErrorItemIndex.audioChannleCount));
                    _avStreamInfo.AppendFormat("audio bit depth: {0}{1}\n", avStreamInfo.AudioBitPerSample, Mark(index, ErrorItemIndex.audioBitPerSample));
                    _avStreamInfo.AppendFormat("audio sampling rate: {0}{1}\n", avStreamInfo.AudioSamplesPerSecond, Mark(index, ErrorItemIndex.audioSamplingRate));
                    break;
            }

            return _avStreamInfo.ToString();
        }

        /// <summary>
        /// Used when a file has neither a picture nor a movie extension: the extension line is
        /// always marked with "*", since the extension is the only thing checked.
        /// </summary>
        public static string GetNoAVFileInfoString(string _contentsPath)
        {
            var _avStreamInfo = new StringBuilder();

            _avStreamInfo.AppendLine("[Input file's info]");
            _avStreamInfo.AppendFormat("file name: {0}\n", Path.GetFileName(_contentsPath));
            _avStreamInfo.AppendFormat("file extension: {0}*\n", Path.GetExtension(_contentsPath));

            return _avStreamInfo.ToString();
        }

        /// <summary>
        /// Returns 0 when the denominator is 0 instead of dividing; otherwise a plain ratio, for
        /// example 25/1 gives 25.0.
        /// </summary>
        private static double GetRate(uint _numerator, uint _denominator)
        {
            double _iRate = 0;

            if (_denominator > 0)
            {
                _iRate = (double)_numerator / (double)_denominator;
            }

            return _iRate;
        }

        /// <summary>
        /// Declared as an extension method, so it can also be called as index.Mark(checkIndex);
        /// returns "*" only on exact equality, for example videoResolution against videoResolution.
        /// </summary>
        private static string Mark(this ErrorItemIndex index, ErrorItemIndex checkIndex)
        {
            return index == checkIndex ? "*" : "";
        }

        /// <summary>
        /// カテゴリと入力ファイルのパスを受取ファイルフォーマットチェックを行う
        /// </summary>
        /// <param name="category">Picture/Movieの種別</param>
        /// <param name="contentsPath">チェックするファイルのパス</param>
        /// <returns>ファイルフォーマットのサポート状況</returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public static ErrorItemIndex CheckFormat(MediaInfo.Category category, string contentsPath)
        {
            // Returns noError when every check for the category passes; any category other than
            // Picture or Movie throws ArgumentOutOfRangeException.
            switch (category)
            {
                case MediaInfo.Category.Picture:
                    return CheckStillPictureFormat(contentsPath);
                case MediaInfo.Category.Movie:
                    return CheckMovieFormat(contentsPath);
                default:
                    // 上記以外は例外のためコードが不正
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// ErrorItemIndex型のエラー種別を返却
        /// </summary>
        /// <param name="_filePath">チェックを行うファイルパス</param>
        /// <returns>エラー項目</returns>
        private static ErrorItemIndex CheckStillPictureFormat(string _filePath)
        {
            // サポートしている静止画の拡張子のみ許容
            if (!CheckExtension(MediaInfo.Category.Picture, _filePath))
            {
                // The extension is tested first so that ShellFile is only opened for files with a
                // picture extension.
                return ErrorItemIndex.stillPictureFileExtension;
            }

            // 静止画のサイズチェック
            if (!CheckStillPictureSize(_filePath))
            {
                return ErrorItemIndex.stillPictureResolution;
            }

            return ErrorItemIndex.noError;
        }

        /// <summary>
        /// Both limits are inclusive: with 8192 x 8192, an image of 8192 x 4000 passes and one of
        /// 8193 x 100 fails. The sizes come from the shell's image properties, so the file must be
        /// readable through ShellFile.
        /// </summary>
        public static bool CheckPictureHeightAndWidth(string _filePath, uint _maxWidth, uint _maxHeight)
        {
            using (var file = ShellFile.FromFilePath(_filePath))
            {
                var horizontalSize = file.Properties.System.Image.HorizontalSize.Value;
                var verticalSize = file.Properties.System.Image.VerticalSize.Value;

                if (horizontalSize > _maxWidth || verticalSize > _maxHeight)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 静止画の横方向、縦方向が最大8192の場合許容
        /// </summary>
        /// <param name="_filePath">ファイルパス</param>
        /// <returns>true:許容、false:非許容</returns>
        private static bool CheckStillPictureSize(string _filePath)
        {
            // Picture files are allowed up to 8192 pixels on each side, with no lower bound.
            return CheckPictureHeightAndWidth(_filePath, 8192, 8192);
        }

        /// <summary>
        ///  ファイルフォーマットチェック
        /// <param name="_filePath">ファイルパス</param>
        /// <returns>ファイルフォーマットのサポート状況</returns>
        /// </summary>
        private static ErrorItemIndex CheckMovieFormat(string _filePath)
        {
            // Checks run in this order and the first failure is returned, so a file with several
            // faults reports only the earliest, for example a wrong codec hides a bad resolution.
            if (!CheckExtension(MediaInfo.Category.Movie, _filePath))
            {
                return ErrorItemIndex.videoFileExtension;
            }

            MJpegConverterCL.AVStreamInfo _avStreamInfo;
            var _conv = new MJpegConverterCL();

            // Stream details are read only after the extension passes, so unsupported extensions
            // never reach the converter.
            _conv.MJ_GetAVStreamInfo(_filePath, out _avStreamInfo);

            // コンテナサポートチェック
            if (!CheckContainer(_avStreamInfo))
            {
                return ErrorItemIndex.container;
            }

            // ビデオストリーム数チェック
            if (!CheckNumOfVideoStream(_avStreamInfo))
            {
                return ErrorItemIndex.numOfVideoStream;
            }

            // ビデオフォーマットチェック
            if (!CheckVideoCodec(_avStreamInfo))
            {
                return ErrorItemIndex.videoFormat;
            }

            // 画サイズチェック
            if (!CheckPictureSize(_avStreamInfo))
            {
                return ErrorItemIndex.videoResolution;
            }

            // JPEGタイプチェック
            if (!CheckJpegType(_avStreamInfo))
            {
                return ErrorItemIndex.videoJpegType;
            }
            // サブサンプリングチェック
            if (!CheckSubSampling(_avStreamInfo))
            {
                return ErrorItemIndex.videoJpegSubSampling;
            }

            // フレームレートチェック
            if (!CheckFrameRate(_avStreamInfo))
            {
                return ErrorItemIndex.videoFrameRate;
            }

            // 音声ストリーム数チェック
            if (!CheckNumOfAudioStream(_avStreamInfo))
            {
                return ErrorItemIndex.numOfAudioStream;
            }

            // Audio properties are checked only when there is exactly one audio stream; zero
            // streams skip them and more than one was already rejected above.
            if (_avStreamInfo.NumOfAudioStream == 1)
            {
                // 音声コーデックチェック
                if (!CheckAudioCodec(_avStreamInfo))
                {
                    return ErrorItemIndex.audioFormat;
                }

                // 音声ビットレートチェック
                if (!CheckAudioBitPerSample(_avStreamInfo))
                {
                    return ErrorItemIndex.audioBitPerSample;
                }

                // 音声サンプリングレートチェック
                if (!CheckSampleRate(_avStreamInfo))
                {
                    return ErrorItemIndex.audioSamplingRate;
                }

                // 音声チャンネル数チェック
                if (!CheckChannelCount(_avStreamInfo))
                {
                    return ErrorItemIndex.audioChannleCount;
                }
            }

            return ErrorItemIndex.noError;
        }

        /// <summary>
        /// Any nonzero ContainerSupport counts as supported here, while the report prints True only
        /// for exactly 1.
        /// </summary>
        private static bool CheckContainer(MJpegConverterCL.AVStreamInfo _avStreamInfo)
        {
            //コンテナサポートチェック
            if (_avStreamInfo.ContainerSupport == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Exactly one video stream is required; 0 or 2 or more fail.
        /// </summary>
        private static bool CheckNumOfVideoStream(MJpegConverterCL.AVStreamInfo _avStreamInfo)
        {
            //ビデオストリーム数が0,2以上の場合はエラー
            if (_avStreamInfo.NumOfVideoStream != 1)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Zero audio streams are allowed; only two or more fail.
        /// </summary>
        private static bool CheckNumOfAudioStream(MJpegConverterCL.AVStreamInfo _avStreamInfo)
        {
            //音声ストリーム数が2以上の場合はエラー
            if (_avStreamInfo.NumOfAudioStream > 1)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Only the MJPG video format passes.
        /// </summary>
        private static bool CheckVideoCodec(MJpegConverterCL.AVStreamInfo _avStreamInfo)
        {
            //ビデオコーデックチェック
            if (_avStreamInfo.VideoFormat != MJpegConverterCL.eVideoFormat.eVideoFormat_MJPG)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Only PCM audio passes.
        /// </summary>
        private static bool CheckAudioCodec(MJpegConverterCL.AVStreamInfo _avStreamInfo)
        {
            //音声コーデックチェック
            if (_avStreamInfo.AudioFormat != MJpegConverterCL.eAudioFormat.eAudioFormat_PCM)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        private static bool CheckPictureSize(MJpegConverterCL.AVStreamInfo _avStreamInfo)
        {
            //画サイズチェック
            int maxWidth = ConvertMaxWidth_AVI;
            int maxHeight = ConvertMaxHeight_AVI;
            uint width = _avStreamInfo.VideoWidth;
            uint height = _avStreamInfo.VideoHeight;
            // Accepts widths 320 to 1280 and heights 240 to 800, both ends inclusive: 640 x 480
            // passes, while 1920 x 1080 fails on width and 320 x 200 fails on height.
            if (width > maxWidth || height > maxHeight || width < 320 || height < 240)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Only non-MJPG input is exempt; an MJPG stream must have the Baseline JPEG type. In
        /// CheckMovieFormat the codec check runs earlier, so the stream is already MJPG by the time
        /// this runs.
        /// </summary>
        private static bool CheckJpegType(MJpegConverterCL.AVStreamInfo _avStreamInfo)
        {
            //JPEGタイプチェック
            if (_avStreamInfo.VideoFormat == MJpegConverterCL.eVideoFormat.eVideoFormat_MJPG && _avStreamInfo.JpegType != MJpegConverterCL.eJpegType.eJpegType_Baseline)
            {
                return false;
            }
            else
            { 
                return true;
            }
        }

        /// <summary>
        /// Rejects only the 411 subsampling value of an MJPG stream; every other subsampling value
        /// passes.
        /// </summary>
        private static bool CheckSubSampling(MJpegConverterCL.AVStreamInfo _avStreamInfo)
        {
            //サブサンプリングチェック
            if (_avStreamInfo.VideoFormat == MJpegConverterCL.eVideoFormat.eVideoFormat_MJPG && _avStreamInfo.JpegSubSampling == MJpegConverterCL.eJpegSubSampling.eJpegSubSampling_411)
            {
                return false;
            }
            else
            { 
                return true;
            }
        }

        /// <summary>
        /// The rate is scaled by 1000 and truncated before comparing with 60000, so 60000/1001
        /// gives 59940 and passes, 60/1 gives exactly 60000 and passes, and 120/1 gives 120000 and
        /// fails.
        /// </summary>
        private static bool CheckFrameRate(MJpegConverterCL.AVStreamInfo _avStreamInfo)
        {
            //フレームレートチェック
            if ((uint)((_avStreamInfo.VideoFrameRateNumerator * 1000d) / _avStreamInfo.VideoFrameRateDenominator) > 60000)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Only 8 or 16 bits per sample pass.
        /// </summary>
        private static bool CheckAudioBitPerSample(MJpegConverterCL.AVStreamInfo _avStreamInfo)
        {
            //音声ビットレートチェック
            if (_avStreamInfo.AudioBitPerSample != 8 && _avStreamInfo.AudioBitPerSample != 16)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Accepts exactly these seven sampling rates; any other value, such as 8000 or 96000,
        /// fails.
        /// </summary>
        private static bool CheckSampleRate(MJpegConverterCL.AVStreamInfo _avStreamInfo)
        {
            //音声サンプリングレートチェック
            return new uint[] {
                11025, 22050, 44100, 16000, 24000,
                32000, 48000 }.Contains(_avStreamInfo.AudioSamplesPerSecond);
        }

        /// <summary>
        /// Only one or two audio channels pass.
        /// </summary>
        private static bool CheckChannelCount(MJpegConverterCL.AVStreamInfo _avStreamInfo)
        {
            //音声チャンネル数チェック
            return new uint[] { 1, 2 }.Contains(_avStreamInfo.AudioNumOfChannel);
        }

        /// <summary>
        /// AVファイルエラーの詳細項目
        /// </summary>
        public enum ErrorItemIndex
        {
            /// <summary>
            /// noError is what every check returns on success; the other values name the first
            /// failing check and select the line that Mark stars in the report.
            /// </summary>
            noError = 0,
            videoFileExtension = 1,
            container = 2,
            numOfVideoStream = 3,
            videoFormat = 4,
            videoResolution = 5,
            videoFrameRate = 6,
            videoProfile = 7,
            videoJpegType = 8,
            videoJpegSubSampling = 9,
            numOfAudioStream = 10,
            audioFormat = 11,
            audioBitPerSample = 12,
            audioSamplingRate = 13,
            audioChannleCount = 14,
            frameworkConnection = 15,
            stillPictureFileExtension = 16,
            stillPictureResolution = 17,
            noPictureAndVideoFileExtension = 18,
        }

        public static string CreateAvailablePictureFormatText()
        {
            // The picture tooltip text comes entirely from the resource string.
            return App.LoadString("TOOLTIP_PLAYLIST_PICTURE_FORMAT");
        }

        public static string CreateConvertVideoFormatText()
        {
            // On Windows 10 the general conversion text is used; on any other system the text with
            // the WIN7 key is returned.
            if (App.CheckOpenApplicationWithWindows10())
            {
                return App.LoadString("TOOLTIP_PLAYLIST_CONVERT_FORMAT");
            }

            return App.LoadString("TOOLTIP_PLAYLIST_CONVERT_FORMAT_WIN7");
        }

        public static string CreateAvailableVideoFormatText()
        {
            // TrimEnd strips trailing whitespace so that exactly one blank line separates the
            // video text from the conversion text.
            var text = App.LoadString("TOOLTIP_PLAYLIST_VIDEO_FORMAT").TrimEnd();
            var text2 = CreateConvertVideoFormatText();
            return text + Environment.NewLine + Environment.NewLine + text2;
        }

        public static string CreateAvailablePictureAndVideoFormatText()
        {
            var text1 = CreateAvailablePictureFormatText();
            var text2 = CreateAvailableVideoFormatText();
            // Layout: picture heading, picture formats, a dashed separator line, video heading,
            // then the video and conversion texts.
            return App.LoadString("PLAYLIST_CONTENT_PICTURE") + Environment.NewLine + text1 + Environment.NewLine + "-------------------------" + Environment.NewLine + App.LoadString("PLAYLIST_CONTENT_VIDEO") + Environment.NewLine + text2;
        }
    }

    #endregion
}

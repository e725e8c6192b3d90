/*
 * Checks whether a video file can be converted and explains why not when it fails. CheckFormat
 * reads the stream details through MJpegConverterCL and runs its checks in a fixed order. Before
 * each check it stores that check's item in the errorIndex field, so after a failure the field
 * names the failing check, and after success it is reset to unknown. GetAVStreamInfoString then
 * reads the same file again and marks the line matching errorIndex, so it has to be called on the
 * same instance after CheckFormat for the mark to be meaningful. Several limits depend on whether
 * App reports Windows 7 or Windows 10.
 */
using System;
using System.Text;
using System.Linq;
using MJpegConverterCLNs;

namespace ContentsManagementApp.Model
{
    public partial class ConvertFileFormatCheck
    {
        //ｴﾗｰ項目index
        public enum CheckItemIndex
        {
            /// <summary>
            /// unknown is the value before any check and after a successful CheckFormat, so in both
            /// cases the report marks no line.
            /// </summary>
            unknown = 0,
            fileExtension = 1,
            container = 2,
            numOfVideoStream = 3,
            videoFormat = 4,
            videoResolution = 5,
            videoFrameRate = 6,
            videoProfile = 7,
            numOfAudioStream = 8,
            audioFormat = 9,
            audioBitPerSample = 10,
            audioSamplingRate = 11,
            audioChannleCount = 12,
            frameworkConnection = 13,
        }

        //ｴﾗｰ項目index取得
        private CheckItemIndex errorIndex = CheckItemIndex.unknown;

        /// <summary>
        /// Every line is marked through GetMark against the instance's errorIndex field, not
        /// against a parameter. Called before CheckFormat, or after a successful one, the report
        /// has no "*" at all.
        /// </summary>
        public string GetAVStreamInfoString(string _filePath)
        {
            //ﾌｧｲﾙのAVStreamInfo取得
            MJpegConverterCL.AVStreamInfo _avStreamInfo;
            var _conv = new MJpegConverterCL();
            _conv.MJ_GetAVStreamInfo(_filePath, out _avStreamInfo);

            var _avStreamInfoStr = new StringBuilder();
            _avStreamInfoStr.AppendLine("[Input file's info]");
            _avStreamInfoStr.AppendFormat("file name: {0}\n", System.IO.Path.GetFileName(_filePath));
            _avStreamInfoStr.AppendFormat("file extension: {0}{1}\n", System.IO.Path.GetExtension(_filePath), GetMark(CheckItemIndex.fileExtension));
            _avStreamInfoStr.AppendFormat("container support: {0}{1}\n", (_avStreamInfo.ContainerSupport == 1), GetMark(CheckItemIndex.container));
            _avStreamInfoStr.AppendFormat("number of video streams: {0}{1}\n", _avStreamInfo.NumOfVideoStream, GetMark(CheckItemIndex.numOfVideoStream));
            _avStreamInfoStr.AppendFormat("video codec: {0}{1}\n", _avStreamInfo.VideoFormat, GetMark(CheckItemIndex.videoFormat));
            _avStreamInfoStr.AppendFormat("video resolution: {0} x {1}{2}\n", _avStreamInfo.VideoWidth, _avStreamInfo.VideoHeight, GetMark(CheckItemIndex.videoResolution));
            _avStreamInfoStr.AppendFormat("frame rate: {0:f3}{1}\n", GetRate(_avStreamInfo.VideoFrameRateNumerator, _avStreamInfo.VideoFrameRateDenominator), GetMark(CheckItemIndex.videoFrameRate));
            _avStreamInfoStr.AppendFormat("video profile: {0}{1}\n", _avStreamInfo.VideoProfile, GetMark(CheckItemIndex.videoProfile));
            _avStreamInfoStr.AppendFormat("number of audio streams: {0}{1}\n", _avStreamInfo.NumOfAudioStream, GetMark(CheckItemIndex.numOfAudioStream));
            _avStreamInfoStr.AppendFormat("audio codec: {0}{1}\n", _avStreamInfo.AudioFormat, GetMark(CheckItemIndex.audioFormat));
            _avStreamInfoStr.AppendFormat("audio channel: {0}{1}\n", _avStreamInfo.AudioNumOfChannel, GetMark(CheckItemIndex.audioChannleCount));
            _avStreamInfoStr.AppendFormat("audio bit depth: {0}{1}\n", _avStreamInfo.AudioBitPerSample, GetMark(CheckItemIndex.audioBitPerSample));
            _avStreamInfoStr.AppendFormat("audio sampling rate: {0}{1}\n", _avStreamInfo.AudioSamplesPerSecond, GetMark(CheckItemIndex.audioSamplingRate));
            // This last line has no trailing newline, unlike the lines above it.
            _avStreamInfoStr.AppendFormat("framework connection: {0}{1}",_avStreamInfo.FrameworkConnection == 1, GetMark(CheckItemIndex.frameworkConnection));

            return _avStreamInfoStr.ToString();
        }

        /// <summary>
        /// Returns 0 for a zero denominator, so the report still prints 0.000 instead of dividing
        /// by zero.
        /// </summary>
        private double GetRate(uint _numerator, uint _denominator)
        {
            double _iRate = 0;
            if (_denominator > 0)
            {
                _iRate = (double)_numerator / (double)_denominator;
            }

            return _iRate;
        }

        /// <summary>
        /// Returns "*" only when the given item equals the item left in errorIndex by the last
        /// CheckFormat call.
        /// </summary>
        private string GetMark(CheckItemIndex _eIndex)
        {
            return (errorIndex != _eIndex) ? "" : "*";
        }

        /// <summary>
        /// Returns false at the first failing check and leaves errorIndex pointing at it; returns
        /// true only after all checks pass.
        /// </summary>
        public bool CheckFormat(string _filePath)
        {
            //ﾌｧｲﾙのAVStreamInfo取得
            MJpegConverterCL.AVStreamInfo _avStreamInfo;
            var _conv = new MJpegConverterCL();
            // Unlike ContentsFileFormatCheck.CheckMovieFormat, stream details are read before the
            // extension is checked, so even a file with a rejected extension is probed by the
            // converter.
            _conv.MJ_GetAVStreamInfo(_filePath, out _avStreamInfo);

            //拡張子ﾁｪｯｸ
            errorIndex = CheckItemIndex.fileExtension;
            // The shared list holds only ".mp4", ".mov" and ".wmv", so ".avi" input stops here
            // with fileExtension.
            if (!ContentsFileFormatCheck.CheckConvertVideoExtension(_filePath))
            {
                return false;
            }
            //ｺﾝﾃﾅｻﾎﾟｰﾄﾁｪｯｸ
            errorIndex = CheckItemIndex.container;
            if (!CheckContainer(_avStreamInfo))
            {
                return false;
            }

            //ﾋﾞﾃﾞｵｽﾄﾘｰﾑ数ﾁｪｯｸ
            errorIndex = CheckItemIndex.numOfVideoStream;
            if (!CheckNumOfVideoStream(_avStreamInfo))
            {
                return false;
            }

            //ﾋﾞﾃﾞｵﾌｫｰﾏｯﾄﾁｪｯｸ
            errorIndex = CheckItemIndex.videoFormat;
            if (!CheckVideoCodec(_avStreamInfo))
            {
                return false;
            }

            //画ｻｲｽﾞﾁｪｯｸ
            errorIndex = CheckItemIndex.videoResolution;
            if (!CheckPictureSize(_avStreamInfo))
            {
                return false;
            }

            //フレームレートチェック
            errorIndex = CheckItemIndex.videoFrameRate;
            if (!CheckFrameRate(_avStreamInfo))
            {
                return false;
            }

            //ｺｰﾃﾞｯｸﾌﾟﾛﾌｧｲﾙﾁｪｯｸ
            errorIndex = CheckItemIndex.videoProfile;
            if (!CheckCodecProfile(_avStreamInfo))
            {
                return false;
            }

            //音声ｽﾄﾘｰﾑ数ﾁｪｯｸ
            errorIndex = CheckItemIndex.numOfAudioStream;
            if (!CheckNumOfAudioStream(_avStreamInfo))
            {
                return false;
            }

            // Audio details are checked only for exactly one audio stream; a file with no audio
            // goes straight on to the framework connection check.
            if (_avStreamInfo.NumOfAudioStream == 1)
            {
                //音声ｺｰﾃﾞｯｸﾁｪｯｸ
                errorIndex = CheckItemIndex.audioFormat;
                if (!CheckAudioCodec(_avStreamInfo))
                {
                    return false;
                }

                //音声ﾋﾞｯﾄﾚｰﾄﾁｪｯｸ
                errorIndex = CheckItemIndex.audioBitPerSample;
                if (!CheckAudioBitPerSample(_avStreamInfo))
                {
                    return false;
                }

                //音声ｻﾝﾌﾟﾘﾝｸﾞﾚｰﾄﾁｪｯｸ
                errorIndex = CheckItemIndex.audioSamplingRate;
                if (!CheckSampleRate(_avStreamInfo))
                {
                    return false;
                }

                //音声ﾁｬﾝﾈﾙ数ﾁｪｯｸ
                errorIndex = CheckItemIndex.audioChannleCount;
                if (!CheckChannelCount(_avStreamInfo))
                {
                    return false;
                }
            }

            //ﾌﾚｰﾑﾜｰｸ接続ﾁｪｯｸ
            errorIndex = CheckItemIndex.frameworkConnection;
            if (!CheckFrameworkConnection(_avStreamInfo))
            {
                return false;
            }

            // A successful run resets errorIndex so that a later report carries no stale mark.
            errorIndex = CheckItemIndex.unknown;
            return true;
        }

        private bool CheckContainer(MJpegConverterCL.AVStreamInfo _avStreamInfo)
        {
            //ｺﾝﾃﾅｻﾎﾟｰﾄﾁｪｯｸ
            if (_avStreamInfo.ContainerSupport == 0)
            {
                return false;
            }
            return true;
        }

        private bool CheckNumOfVideoStream(MJpegConverterCL.AVStreamInfo _avStreamInfo)
        {
            //ﾋﾞﾃﾞｵｽﾄﾘｰﾑ数が0,2以上の場合はｴﾗｰ
            if (_avStreamInfo.NumOfVideoStream != 1)
            {
                return false;
            }
            return true;
        }

        private bool CheckNumOfAudioStream(MJpegConverterCL.AVStreamInfo _avStreamInfo)
        {
            //音声ｽﾄﾘｰﾑ数が2以上の場合はｴﾗｰ
            if (_avStreamInfo.NumOfAudioStream > 1)
            {
                return false;
            }
            return true;
        }

        private bool CheckPictureSize(MJpegConverterCL.AVStreamInfo _avStreamInfo)
        {
            //画ｻｲｽﾞﾁｪｯｸ
            int maxWidth;
            int maxHeight;
            // On Windows 7 the limit is 1920 x 1080, and otherwise 4096 x 2160; the minimum of 320
            // x 240 holds on both. For example, 3840 x 2160 passes on Windows 10 but fails on
            // Windows 7.
            if (App.CheckOpenApplicationWithWindows7())
            {
                maxWidth = 1920;
                maxHeight = 1080;
            }
            else
            {
                maxWidth = 4096;
                maxHeight = 2160;
            }
            uint width = _avStreamInfo.VideoWidth;
            uint height = _avStreamInfo.VideoHeight;
            if (width > maxWidth || height > maxHeight || width < 320 || height < 240)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        private bool CheckFrameRate(MJpegConverterCL.AVStreamInfo _avStreamInfo)
        {
            //フレームレートチェック
            if ((uint)((_avStreamInfo.VideoFrameRateNumerator * 1000d) / _avStreamInfo.VideoFrameRateDenominator) > 60000)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Static, and applies a stricter limit of 30 frames per second, compared without division:
        /// 30000/1001 passes because 30000 is not above 30030, while 60/1 fails because 60 is above
        /// 30.
        /// </summary>
        public static bool CheckConvertMP4FrameRate(MJpegConverterCL.AVStreamInfo _avStreamInfo)
        {
            //フレームレートチェック
            if (!(_avStreamInfo.VideoFrameRateNumerator <= (_avStreamInfo.VideoFrameRateDenominator * 30)))
            {
                return false;
            }            
            return true;
        }

        private bool CheckCodecProfile(MJpegConverterCL.AVStreamInfo _avStreamInfo)
        {
            //ｺｰﾃﾞｯｸﾌﾟﾛﾌｧｲﾙﾁｪｯｸ
            if (_avStreamInfo.VideoFormat == MJpegConverterCL.eVideoFormat.eVideoFormat_H264 && _avStreamInfo.VideoProfile >= 110)
            {
                return false;
            }
            return true;
        }

        private bool CheckAudioBitPerSample(MJpegConverterCL.AVStreamInfo _avStreamInfo)
        {
            //音声ﾋﾞｯﾄﾚｰﾄﾁｪｯｸ
            if (App.CheckOpenApplicationWithWindows10())
            {
                return new uint[] { 8, 16, 24, 32 }.Contains(_avStreamInfo.AudioBitPerSample);
            }
            else
            {
                return new uint[] { 8, 16 }.Contains(_avStreamInfo.AudioBitPerSample);
            }
        }

        private bool CheckSampleRate(MJpegConverterCL.AVStreamInfo _avStreamInfo)
        {
            // The same seven rates as ContentsFileFormatCheck.CheckSampleRate; any rate not in
            // this list fails.
            uint[] _sampleRate = { 11025, 22050, 44100, 16000, 24000, 32000, 48000 };
            uint _sampleRateValue = _avStreamInfo.AudioSamplesPerSecond;
            //音声ｻﾝﾌﾟﾘﾝｸﾞﾚｰﾄﾁｪｯｸ
            return _sampleRate.Contains(_sampleRateValue);
        }

        /// <summary>
        /// Only mono or stereo, one or two channels, passes.
        /// </summary>
        private bool CheckChannelCount(MJpegConverterCL.AVStreamInfo _avStreamInfo)
        {
            //音声チャンネル数チェック
            return new uint[] { 1, 2 }.Contains(_avStreamInfo.AudioNumOfChannel);
        }

        /// <summary>
        /// Any nonzero FrameworkConnection value passes; the report prints True only for exactly 1.
        /// </summary>
        private bool CheckFrameworkConnection(MJpegConverterCL.AVStreamInfo _avStreamInfo)
        {
            //ﾌﾚｰﾑﾜｰｸ接続ﾁｪｯｸ
            if (_avStreamInfo.FrameworkConnection == 0)
            {
                return false;
            }
            return true;
        }
    }
}

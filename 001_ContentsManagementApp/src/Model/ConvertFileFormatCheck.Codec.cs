/*
 * Decides, as part of ConvertFileFormatCheck, whether the video and audio formats that the
 * converter library reports for a stream are accepted. Each check is a switch in which the listed
 * formats return true and every other value returns false. HEVC video is the only case that
 * depends on the running OS.
 */
using MJpegConverterCLNs;

namespace ContentsManagementApp.Model
{
    public partial class ConvertFileFormatCheck
    {
        private bool CheckVideoCodec(MJpegConverterCL.AVStreamInfo _avStreamInfo)
        {
            //ﾋﾞﾃﾞｵｺｰﾃﾞｯｸﾁｪｯｸ
            switch (_avStreamInfo.VideoFormat)
            {
                case MJpegConverterCL.eVideoFormat.eVideoFormat_H264:
                case MJpegConverterCL.eVideoFormat.eVideoFormat_MP4V:
                case MJpegConverterCL.eVideoFormat.eVideoFormat_MP4S:
                case MJpegConverterCL.eVideoFormat.eVideoFormat_M4S2:
                case MJpegConverterCL.eVideoFormat.eVideoFormat_MP43:
                case MJpegConverterCL.eVideoFormat.eVideoFormat_WMV1:
                case MJpegConverterCL.eVideoFormat.eVideoFormat_WMV2:
                case MJpegConverterCL.eVideoFormat.eVideoFormat_WMV3:
                case MJpegConverterCL.eVideoFormat.eVideoFormat_WVC1:
                case MJpegConverterCL.eVideoFormat.eVideoFormat_MJPG:
                    return true;
                case MJpegConverterCL.eVideoFormat.eVideoFormat_HEVC:
                    // HEVCはWindows 10以降のみ
                    return App.CheckOpenApplicationWithWindows10();
                // Any format not listed here, including unknown values, is rejected.
                default:
                    return false;
            }
        }

        private bool CheckAudioCodec(MJpegConverterCL.AVStreamInfo _avStreamInfo)
        {
            //音声ｺｰﾃﾞｯｸﾁｪｯｸ
            switch (_avStreamInfo.AudioFormat)
            {
                case MJpegConverterCL.eAudioFormat.eAudioFormat_PCM:
                case MJpegConverterCL.eAudioFormat.eAudioFormat_AAC:
                case MJpegConverterCL.eAudioFormat.eAudioFormat_MP3:
                case MJpegConverterCL.eAudioFormat.eAudioFormat_MPEG:
                case MJpegConverterCL.eAudioFormat.eAudioFormat_WMAudioV8:
                case MJpegConverterCL.eAudioFormat.eAudioFormat_WMAudioV9:
                    return true;
                default:
                    // Any audio format not listed above is rejected.
                    return false;
            }
        }
    }
}

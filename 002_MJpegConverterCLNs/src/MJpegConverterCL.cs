using System;
using System.Runtime.InteropServices;

namespace MJpegConverterCLNs
{
    /// <summary>
    /// Mjpeg Converter for C#
    /// </summary>
    public class MJpegConverterCL
    {
        /// <summary>
        /// Media file infomation structure.
        /// </summary>
        public struct AVStreamInfo
        {
            /// <summary>
            /// Filled by the native side through GetAVStreamInfoFunc, so the field order, count and
            /// sizes must match the native struct exactly. The default sequential layout keeps this
            /// order, and each enum field marshals as a 4-byte int.
            /// </summary>
            public uint ContainerSupport;
            public uint NumOfVideoStream;
            public uint NumOfAudioStream;
            public eVideoFormat VideoFormat;
            public eAudioFormat AudioFormat;
            public uint VideoWidth;
            public uint VideoHeight;
            /// <summary>
            /// The frame rate is a ratio, e.g. 30000 / 1001 ≈ 29.97 frames per second. Check the
            /// denominator for zero before dividing.
            /// </summary>
            public uint VideoFrameRateNumerator;
            public uint VideoFrameRateDenominator;
            public uint VideoProfile;
            public uint AudioBitPerSample;
            public uint AudioSamplesPerSecond;
            public uint AudioNumOfChannel;
            public uint FrameworkConnection;
            public long Duration;
            public eJpegType JpegType;
            public eJpegSubSampling JpegSubSampling;
        }
        /// <summary>
        /// The native calls return these codes as int; cast a result to eMJError to compare. The
        /// values follow the HRESULT layout, where the high bit marks failure, so every error is
        /// negative and S_OK is 0.
        /// </summary>
        public enum eMJError
        {
            S_OK = 0,
            /// <summary>
            /// unchecked is needed because 0x8007000E exceeds int.MaxValue. The cast keeps the bit
            /// pattern and yields a negative int.
            /// </summary>
            E_OUTOFMEMORY = unchecked((int)0x8007000E),       // 0x8007000E

            /// <summary>
            /// Converter-specific codes share the 0x8004 prefix (failure bit plus interface
            /// facility) and differ only in the low word.
            /// </summary>
            MJERR_INPUTFILE_NOT_FOUND = unchecked((int)0x80041011),  // 0x80041011
            MJERR_OUTPUTFILE_OPEN_ERR = unchecked((int)0x80041012),  // 0x80041012
            MJERR_QUALITY_RANGE_ERR = unchecked((int)0x80041013),  // 0x80041013
            MJERR_WIDTH_ERR = unchecked((int)0x80041014),  // 0x80041014
            MJERR_HEIGHT_ERR = unchecked((int)0x80041015),  // 0x80041015
            MJERR_VIDEO_STREAM_NOT_FOUND = unchecked((int)0x80041016),  // 0x80041016
            MJERR_AUDIO_STREAM_NUM_ERR = unchecked((int)0x80041017),  // 0x80041017
            MJERR_VIDEO_PROFILE_ERR = unchecked((int)0x80041018),  // 0x80041018
            MJERR_VIDEO_SIZE_ERR = unchecked((int)0x80041019),  // 0x80041019
            MJERR_VIDEO_FRAME_RATE_ERR = unchecked((int)0x8004101A),  // 0x8004101A
            MJERR_CHUNK_SIZE_ERR = unchecked((int)0x8004101B),  // 0x8004101B
            MJERR_DISK_SPECE_ERR = unchecked((int)0x8004101C),  // 0x8004101C
            MJERR_FATAL_ERR = unchecked((int)0x8004101D),  // 0x8004101D
            MJERR_STREAM_FORMAT_ERR = unchecked((int)0x8004101F)   // 0x8004101F
        }
        /// <summary>
        /// Members after Unknown take implicit consecutive values, so each name's position is its
        /// numeric value on the native side. Inserting or reordering names shifts every later
        /// value.
        /// </summary>
        public enum eVideoFormat
        {
            eVideoFormat_Unknown = 0,
            eVideoFormat_RGB32,
            eVideoFormat_ARGB32,
            eVideoFormat_RGB24,
            eVideoFormat_RGB555,
            eVideoFormat_RGB565,
            eVideoFormat_RGB8,
            eVideoFormat_AI44,
            eVideoFormat_AYUV,
            eVideoFormat_YUY2,
            eVideoFormat_YVYU,
            eVideoFormat_YVU9,
            eVideoFormat_UYVY,
            eVideoFormat_NV11,
            eVideoFormat_NV12,
            eVideoFormat_YV12,
            eVideoFormat_I420,
            eVideoFormat_IYUV,
            eVideoFormat_Y210,
            eVideoFormat_Y216,
            eVideoFormat_Y410,
            eVideoFormat_Y416,
            eVideoFormat_Y41P,
            eVideoFormat_Y41T,
            eVideoFormat_Y42T,
            eVideoFormat_P210,
            eVideoFormat_P216,
            eVideoFormat_P010,
            eVideoFormat_P016,
            eVideoFormat_v210,
            eVideoFormat_v216,
            eVideoFormat_v410,
            eVideoFormat_MP43,
            eVideoFormat_MP4S,
            eVideoFormat_M4S2,
            eVideoFormat_MP4V,
            eVideoFormat_WMV1,
            eVideoFormat_WMV2,
            eVideoFormat_WMV3,
            eVideoFormat_WVC1,
            eVideoFormat_MSS1,
            eVideoFormat_MSS2,
            eVideoFormat_MPG1,
            eVideoFormat_DVSL,
            eVideoFormat_DVSD,
            eVideoFormat_DVHD,
            eVideoFormat_DV25,
            eVideoFormat_DV50,
            eVideoFormat_DVH1,
            eVideoFormat_DVC,
            eVideoFormat_H264,
            eVideoFormat_MJPG,
            eVideoFormat_420O,
            eVideoFormat_HEVC,
            eVideoFormat_HEVC_ES,
            eVideoFormat_H263
        }
        /// <summary>
        /// Implicitly numbered like eVideoFormat, so the order must match the native definition.
        /// </summary>
        public enum eAudioFormat
        {
            eAudioFormat_Unknown = 0,
            eAudioFormat_PCM,
            eAudioFormat_Float,
            eAudioFormat_DTS,
            eAudioFormat_Dolby_AC3_SPDIF,
            eAudioFormat_DRM,
            eAudioFormat_WMAudioV8,
            eAudioFormat_WMAudioV9,
            eAudioFormat_WMAudio_Lossless,
            eAudioFormat_WMASPDIF,
            eAudioFormat_MSP1,
            eAudioFormat_MP3,
            eAudioFormat_MPEG,
            eAudioFormat_AAC,
            eAudioFormat_ADTS,
            eAudioFormat_AMR_NB,
            eAudioFormat_AMR_WB,
            eAudioFormat_AMR_WP
        }

        /// <summary>
        /// Most values equal the H.264 profile_idc numbers (66 baseline, 77 main, 100 high). Simple
        /// and Base share 66, so ToString on 66 may return either name, and a switch can list only
        /// one of them.
        /// </summary>
        public enum eAVEncH264VProfile
        {
            eAVEncH264VProfile_unknown = 0,
            eAVEncH264VProfile_Simple = 66,
            eAVEncH264VProfile_Base = 66,
            eAVEncH264VProfile_Main = 77,
            eAVEncH264VProfile_High = 100,
            eAVEncH264VProfile_422 = 122,
            eAVEncH264VProfile_High10 = 110,	// H264 specific types
            eAVEncH264VProfile_444 = 144,
            eAVEncH264VProfile_Extended = 88,
            eAVEncH264VProfile_ScalableBase = 83,
            eAVEncH264VProfile_ScalableHigh = 86,      // end of H264 specific types
            eAVEncH264VProfile_MultiviewHigh = 118,
            eAVEncH264VProfile_StereoHigh = 128,
            eAVEncH264VProfile_ConstrainedBase = 256,    // H264 constrained profile
            eAVEncH264VProfile_UCConstrainedHigh = 257,    // MPEG5 Multi-Resolution-Frame-Compatible stereo high profile
            eAVEncH264VProfile_UCScalableConstrainedBase = 258,    // MPEG5 Scalable constrained base profile
            eAVEncH264VProfile_UCScalableConstrainedHigh = 259   // MPEG5 Scalable constrained high profile
        }
        public enum eJpegType
        {
            eJpegType_Unknown = 0,
            eJpegType_Baseline = 1,
            eJpegType_Sequential = 2,
            eJpegType_Progressive = 3,
            eJpegType_Lossless = 4,
        }

        public enum eJpegSubSampling
        {
            eJpegSubSampling_Unknown = 0,
            eJpegSubSampling_444 = 1,
            eJpegSubSampling_422 = 2,
            eJpegSubSampling_420 = 3,
            eJpegSubSampling_411 = 4
        }

        /// <summary>
        /// Opaque native instance passed as the first argument of every native call. It is left as
        /// IntPtr.Zero if CreateInstanceFunc fails.
        /// </summary>
        private IntPtr m_hMJpegConverter;

        /// <summary>
        /// Cdecl must match how the DLL exports its functions, and the DLL must match the process
        /// bitness. CharSet.Unicode marshals each string as a null-terminated UTF-16 pointer.
        /// </summary>
        [DllImport("MJpegConverter.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int CreateInstanceFunc(IntPtr instance);

        [DllImport("MJpegConverter.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int DeleteInstanceFunc(IntPtr instance);

        [DllImport("MJpegConverter.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int ConvertFunc(
            IntPtr instance,
            string srcFileName,
            string dstFileName,
            int quality,
            int maxOutWidth,
            int maxOutHeight);

        [DllImport("MJpegConverter.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int ConvertByMediaFoundationFunc(
            IntPtr instance,
            string srcFileName,
            string dstFileName,
            int quality,
            int maxOutWidth,
            int maxOutHeight);

        [DllImport("MJpegConverter.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int ConvertByDirectShowFunc(
            IntPtr instance,
            string srcFileName,
            string dstFileName,
            int quality,
            int maxOutWidth,
            int maxOutHeight);

        [DllImport("MJpegConverter.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetDurationFunc(IntPtr instance, IntPtr duration);

        [DllImport("MJpegConverter.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetCurrentPositionFunc(IntPtr instance, IntPtr position);

        [DllImport("MJpegConverter.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int StopFunc(IntPtr instance);

        [DllImport("MJpegConverter.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetAVStreamInfoFunc(
            IntPtr instance,
            string srcFileName,
            out AVStreamInfo avStreamInfo);

        /// <summary>
        /// If creation fails, the handle is left as IntPtr.Zero.
        /// </summary>
        public MJpegConverterCL()
        {
            CreateInstance(out m_hMJpegConverter);
        }

        /// <summary>
        /// Runs on the finalizer thread only after the object is collected, so the native instance
        /// and what it holds live until then.
        /// </summary>
        ~MJpegConverterCL()
        {
            MJpegConverterCL.DeleteInstanceFunc(m_hMJpegConverter);
        }

        private int CreateInstance(out IntPtr instance)
        {
            IntPtr[] m_handle = new IntPtr[1];
            // Sized by IntPtr: 4 bytes in a 32-bit process and 8 in a 64-bit one, matching the
            // native pointer that CreateInstanceFunc writes here.
            IntPtr ptrMem = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(IntPtr)));
            int result = MJpegConverterCL.CreateInstanceFunc(ptrMem);
            if (result != 0)
            {
                // On failure the buffer holds nothing usable, so it is freed and IntPtr.Zero is
                // handed back.
                Marshal.FreeCoTaskMem(ptrMem);
                instance = IntPtr.Zero;
                return result;
            }
            // The handle must be copied out before the buffer is freed; every path frees the
            // buffer exactly once.
            Marshal.Copy(ptrMem, m_handle, 0, 1);
            Marshal.FreeCoTaskMem(ptrMem);
            instance = m_handle[0];
            return result;
        }

        #region Export Library


        /// <summary>
        /// Convert a video file to MJPEG.
        /// </summary>
        /// <param name="srcFileName">The source video file you want to transcode.</param>
        /// <param name="dstFileName">The destination video file name.</param>
        /// <param name="quality">MJPEG quality value: larger value means lower image quality. It will be clipped in 50 - 100.</param>
        /// <param name="maxOutWidth">Max output frame width(in pixel).It will be clipped downward to even.</param>
        /// <param name="maxOutHeight">Max output frame height(in pixel).It will be clipped downward to even.</param>
        public int MJ_Convert(string srcFileName, string dstFileName, int quality, int maxOutWidth, int maxOutHeight)
        {
            // Returns the native result code unchanged. 0 means success; other values can be
            // compared against eMJError.
            int result = MJpegConverterCL.ConvertFunc(m_hMJpegConverter, srcFileName, dstFileName, quality, maxOutWidth, maxOutHeight);
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Convert a video file by MediaFoundation framework
        /// Please call this function, when you have any problems about MJ_Convert function.
        /// </summary>
        /// <param name="srcFileName">The source video file you want to transcode.</param>
        /// <param name="dstFileName">The destination video file name.</param>
        /// <param name="quality">MJPEG quality value: larger value means lower image quality. It will be clipped in 50 - 100.</param>
        /// <param name="maxOutWidth">Max output frame width(in pixel).It will be clipped downward to even.</param>
        /// <param name="maxOutHeight">Max output frame height(in pixel).It will be clipped downward to even.</param>
        public int MJ_ConvertByMediaFoundation(string srcFileName, string dstFileName, int quality, int maxOutWidth, int maxOutHeight)
        {
            int result = MJpegConverterCL.ConvertByMediaFoundationFunc(m_hMJpegConverter, srcFileName, dstFileName, quality, maxOutWidth, maxOutHeight);
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Convert a video file by DirectShow framework
        /// Please call this function, when you have any problems about MJ_Convert function.
        /// </summary>
        /// <param name="srcFileName">The source video file you want to transcode.</param>
        /// <param name="dstFileName">The destination video file name.</param>
        /// <param name="quality">MJPEG quality value: larger value means lower image quality. It will be clipped in 50 - 100.</param>
        /// <param name="maxOutWidth">Max output frame width(in pixel).It will be clipped downward to even.</param>
        /// <param name="maxOutHeight">Max output frame height(in pixel).It will be clipped downward to even.</param>
        public int MJ_ConvertByDirectShow(string srcFileName, string dstFileName, int quality, int maxOutWidth, int maxOutHeight)
        {
            int result = MJpegConverterCL.ConvertByDirectShowFunc(m_hMJpegConverter, srcFileName, dstFileName, quality, maxOutWidth, maxOutHeight);
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Get the total time units to transcode in long type value
        /// 10 000 000 = 1sec.
        /// </summary>
        public int MJ_GetDuration(out long duration)
        {
            // The native side writes one 64-bit value into an 8-byte unmanaged buffer, which is
            // copied into tmp before being freed.
            long[] tmp = new long[1];
            IntPtr ptrMem = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(long)));
            int ret = MJpegConverterCL.GetDurationFunc(m_hMJpegConverter, ptrMem);
            if (ret != 0)
            {
                Marshal.FreeCoTaskMem(ptrMem);
                // On failure the duration is 0, which only the return code tells apart from a
                // zero-length source.
                duration = 0;
                return ret;
            }
            Marshal.Copy(ptrMem, tmp, 0, 1);
            Marshal.FreeCoTaskMem(ptrMem);
            // In 100 ns units: 600 000 000 is 60 seconds.
            duration = tmp[0];
            return ret;
        }

        /// <summary>
        /// Get the current time units that you are transcoding in long type value
        /// 10 000 000 = 1sec.
        /// </summary>
        public int MJ_GetCurrentPosition(out long position)
        {
            // Progress is position / duration, e.g. 150 000 000 / 600 000 000 = 25%. Check both
            // return codes first, since a failed call leaves 0 and integer division by a zero
            // duration throws.
            long[] tmp = new long[1];
            IntPtr ptrMem = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(long)));
            int ret = MJpegConverterCL.GetCurrentPositionFunc(m_hMJpegConverter, ptrMem);
            if (ret != 0)
            {
                Marshal.FreeCoTaskMem(ptrMem);
                position = 0;
                return ret;
            }
            Marshal.Copy(ptrMem, tmp, 0, 1);
            Marshal.FreeCoTaskMem(ptrMem);
            position = tmp[0];
            // ret is 0 on this path, so this is the same as returning ret.
            return 0;
        }

        /// <summary>
        /// Stop Transcoding.
        /// </summary>
        public int MJ_Stop()
        {
            return MJpegConverterCL.StopFunc(m_hMJpegConverter);
        }

        /// <summary>
        /// GetAVStreamInfo
        /// <param name="srcFileName">Input file name.</param>
        /// </summary>
        public int MJ_GetAVStreamInfo(string srcFileName, out AVStreamInfo avStreamInfo)
        {
            // The marshaller copies the native struct back into avStreamInfo after the call, so
            // AVStreamInfo must keep the native layout.
            return MJpegConverterCL.GetAVStreamInfoFunc(m_hMJpegConverter, srcFileName, out avStreamInfo);
        }
        #endregion
    }
}

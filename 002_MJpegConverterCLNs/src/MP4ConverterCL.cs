using System;
using System.Text;
using System.Runtime.InteropServices;

namespace MJpegConverterCLNs
{
    /// <summary>
    /// MP4 Converter for C#
    /// </summary>
    public class MP4ConverterCL
    {
        /// <summary>
        /// Passed to the native side as plain numbers, so each value must match the native
        /// definition.
        /// </summary>
        public enum MP4RateControlMode
        {
            UnconstrainedVBR = 0,   //!< Unconstrained VBR. Quality control is based on UI setting value.
            QualityVBR = 1,   //!< Quality VBR. Quality control is based on UI setting value.
            CBR = 2,    //!< CBR mode. AAC only.
            PeakConstrainedVBR = 3    //!< Peak Constrained VBR. Max bitrate control is based on UI setting bitrate. AAC only.
        }
        public enum MP4AudioMode
        {
            /// <summary>
            /// Each value is the bitrate in bytes per second: 12000 × 8 = 96 000 bits per second,
            /// i.e. 96 kbps.
            /// </summary>
            AAC_96kbps = 12000,
            AAC_128kbps = 16000,
            AAC_160kbps = 20000,
            AAC_192kbps = 24000
        }

        /// <summary>
        /// Passed by reference to ConvertFunc, so the field order and sizes must match the native
        /// struct: eleven 4-byte fields, 44 bytes in all, with the enums marshalled as int.
        /// </summary>
        public struct MP4Param
        {
            public uint VideoMaxWidth;
            public uint VideoMaxHeight;
            public MP4RateControlMode VideoEncodeMode;
            public MP4AudioMode AudioEncodeMode;
            public uint VideoQualityParam;
            public uint VideoQualityParam2;
            public uint UseWin8Extension;
            public uint UseCABAC;
            public uint BPictureCount;
            public uint Complexity;
            public uint DebugLog;
        };

        /// <summary>
        /// Opaque native instance used by every native call. It is left as IntPtr.Zero if creation
        /// fails.
        /// </summary>
        private IntPtr m_hConverter;

        [DllImport("MP4Converter.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int CreateInstanceFunc(IntPtr instance);

        [DllImport("MP4Converter.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int DeleteInstanceFunc(IntPtr instance);

        [DllImport("MP4Converter.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int ConvertFunc(
            IntPtr instance,
            string srcFileName,
            string dstFileName,
            ref MP4Param param);

        [DllImport("MP4Converter.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetErrorMessageFunc(IntPtr instance, StringBuilder buf, uint length);

        [DllImport("MP4Converter.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetDurationFunc(IntPtr instance, IntPtr duration);

        [DllImport("MP4Converter.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetCurrentPositionFunc(IntPtr instance, IntPtr position);

        [DllImport("MP4Converter.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int StopFunc(IntPtr instance);

        public MP4ConverterCL()
        {
            CreateInstance(out m_hConverter);
        }

        /// <summary>
        /// Runs on the finalizer thread only after the object is collected, so the native instance
        /// lives until then.
        /// </summary>
        ~MP4ConverterCL()
        {
            MP4ConverterCL.DeleteInstanceFunc(m_hConverter);
        }

        private int CreateInstance(out IntPtr instance)
        {
            IntPtr[] m_handle = new IntPtr[1];
            // Pointer-sized buffer the native side writes the handle into. The handle is copied
            // out before the buffer is freed.
            IntPtr ptrMem = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(IntPtr)));
            int result = MP4ConverterCL.CreateInstanceFunc(ptrMem);
            if (result != 0)
            {
                Marshal.FreeCoTaskMem(ptrMem);
                instance = IntPtr.Zero;
                return result;
            }
            Marshal.Copy(ptrMem, m_handle, 0, 1);
            Marshal.FreeCoTaskMem(ptrMem);
            instance = m_handle[0];
            return result;
        }

        #region Export Library


        /// <summary>
        /// Convert a video file to MP4.
        /// </summary>
        /// <param name="srcFileName">The source video file you want to transcode.</param>
        /// <param name="dstFileName">The destination video file name.</param>
        /// <param name="param">MP4Param value.</param>
        public int MJ_Convert(string srcFileName, string dstFileName, ref MP4Param param)
        {
            // Because param is passed by ref, any values the native side writes into it are
            // visible to the caller after return.
            int result = MP4ConverterCL.ConvertFunc(m_hConverter, srcFileName, dstFileName, ref param);
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Get the ErrorMessage string type value
        /// This value updated when some errors occured
        /// </summary>
        public string MJ_GetErrorMessage()
        {
            // The capacity and the length argument must stay equal so the native side never writes
            // past the buffer. The text is UTF-16 because of CharSet.Unicode, and if nothing is
            // written an empty string is returned.
            StringBuilder sb = new StringBuilder(256);
            MP4ConverterCL.GetErrorMessageFunc(m_hConverter, sb, 256u);
            return sb.ToString();
        }

        /// <summary>
        /// Get the total time units to transcode in long type value
        /// 10 000 000 = 1sec.
        /// </summary>
        public int MJ_GetDuration(out long duration)
        {
            long[] tmp = new long[1];
            // Same pattern as MJpegConverterCL: an 8-byte buffer for one 64-bit value, copied out
            // before the free.
            IntPtr ptrMem = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(long)));
            int ret = MP4ConverterCL.GetDurationFunc(m_hConverter, ptrMem);
            if (ret != 0)
            {
                Marshal.FreeCoTaskMem(ptrMem);
                duration = 0;
                return ret;
            }
            Marshal.Copy(ptrMem, tmp, 0, 1);
            Marshal.FreeCoTaskMem(ptrMem);
            duration = tmp[0];
            return ret;
        }

        /// <summary>
        /// Get the current time units that you are transcoding in long type value
        /// 10 000 000 = 1sec.
        /// </summary>
        public int MJ_GetCurrentPosition(out long position)
        {
            long[] tmp = new long[1];
            IntPtr ptrMem = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(long)));
            int ret = MP4ConverterCL.GetCurrentPositionFunc(m_hConverter, ptrMem);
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
        /// Stop Transcode.
        /// </summary>
        public int MJ_Stop()
        {
            return MP4ConverterCL.StopFunc(m_hConverter);
        }

        #endregion
    }
}

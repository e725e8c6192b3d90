/*
 * Runs the converter library's MJPEG and MP4 converters on short movies that ffmpeg generates in a
 * temporary folder, then reads the results back through MJ_GetAVStreamInfo. Each conversion is
 * checked for its return code, its output format and size, and its duration and position counters,
 * in units where a 2 s movie measures 20,000,000. Each test also checks a missing-input or stop
 * case.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MJpegConverterCLNs;
using Xunit;

namespace ContentsManagementApp.Tests
{
    /// <summary>
    /// The converter library (002) on movies made here with ffmpeg.
    /// </summary>
    public class ConverterLibraryTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder, which
        /// Dispose removes afterwards.
        /// </summary>
        private readonly TestFolder dir = new TestFolder();

        public void Dispose()
        {
            dir.Dispose();
        }

        private void Ffmpeg(string arguments)
        {
            var start = new ProcessStartInfo("ffmpeg", "-v error -y " + arguments) { UseShellExecute = false };
            using (var process = Process.Start(start))
            {
                process.WaitForExit();
                // A failed generation stops the test here, before any converter runs.
                Assert.Equal(0, process.ExitCode);
            }
        }

        /// <summary>H.264 + AAC test pattern with a tone, 2 s; repeated by stream copy for a longer one.</summary>
        private string MakeMovie(string size, int repeat = 1)
        {
            // Both the testsrc video and the sine audio are cut to 2 s by -t 2.
            string clip = dir.Combine("clip.mp4");
            Ffmpeg(string.Format("-f lavfi -i testsrc=size={0}:rate=30 -f lavfi -i sine=sample_rate=44100 -t 2 -c:v libx264 -preset ultrafast -pix_fmt yuv420p -c:a aac \"{1}\"", size, clip));
            if (repeat == 1)
            {
                return clip;
            }
            string movie = dir.Combine("movie.mp4");
            // -stream_loop n plays the input n extra times, so repeat = 100 loops 99 more times
            // and gives a movie of about 200 s.
            Ffmpeg(string.Format("-stream_loop {0} -i \"{1}\" -c copy \"{2}\"", repeat - 1, clip, movie));
            return movie;
        }

        [Fact]
        public void ConvertsToMJpegAviWithinTheMaximumSize()
        {
            string dst = dir.Combine("out.avitmp");
            var converter = new MJpegConverterCL();

            // A 1920x1080 source fitted inside 1280x800 keeps its 16:9 shape: width limits, 1920 ×
            // 2/3 = 1280 and 1080 × 2/3 = 720, as asserted below.
            Assert.Equal(0, converter.MJ_Convert(MakeMovie("1920x1080"), dst, 90, 1280, 800));

            MJpegConverterCL.AVStreamInfo info;
            Assert.Equal(0, converter.MJ_GetAVStreamInfo(dst, out info));
            Assert.Equal(MJpegConverterCL.eVideoFormat.eVideoFormat_MJPG, info.VideoFormat);
            Assert.Equal(MJpegConverterCL.eJpegType.eJpegType_Baseline, info.JpegType);
            Assert.Equal(MJpegConverterCL.eAudioFormat.eAudioFormat_PCM, info.AudioFormat);
            Assert.Equal(1280u, info.VideoWidth);
            Assert.Equal(720u, info.VideoHeight);
            // A 2 s movie measures 20,000,000 here, so this range allows 0.1 s either way.
            Assert.InRange(info.Duration, 19000000L, 21000000L);

            // The Media Foundation and DirectShow paths must report a missing input with the same
            // error code.
            int notFound = (int)MJpegConverterCL.eMJError.MJERR_INPUTFILE_NOT_FOUND;
            Assert.Equal(notFound, converter.MJ_ConvertByMediaFoundation(dir.Combine("missing.mp4"), dst, 90, 1280, 800));
            Assert.Equal(notFound, converter.MJ_ConvertByDirectShow(dir.Combine("missing.mp4"), dst, 90, 1280, 800));
        }

        [Fact]
        public async Task StopEndsARunningConversionWithS_OK()
        {
            string src = MakeMovie("1280x720", 100);
            string dst = dir.Combine("out.avitmp");
            var converter = new MJpegConverterCL();
            // The conversion runs on a pool thread so that this thread can poll its counters and
            // stop it.
            Task<int> convert = Task.Run(() => converter.MJ_Convert(src, dst, 60, 1280, 800));

            long duration = 0, position = 0;
            var clock = Stopwatch.StartNew();
            // Polls every 100 ms until the position leaves 0, the conversion ends on its own, or
            // 30 s pass.
            while (position == 0 && !convert.IsCompleted && clock.ElapsedMilliseconds < 30000)
            {
                Thread.Sleep(100);
                converter.MJ_GetDuration(out duration);
                converter.MJ_GetCurrentPosition(out position);
            }
            // The 200 s movie measures 2,000,000,000, so the range allows 5% either way.
            Assert.InRange(duration, 1900000000L, 2100000000L);
            // The position must lie strictly inside the movie, so that the stop below interrupts a
            // running conversion.
            Assert.InRange(position, 1L, duration - 1);

            converter.MJ_Stop();
            // WhenAny gives back whichever task finishes first, so this asserts the conversion
            // ends within 5 s of MJ_Stop, and not the delay.
            Assert.Same(convert, await Task.WhenAny(convert, Task.Delay(5000)));
            // A stopped conversion returns 0, the same as a finished one.
            Assert.Equal(0, await convert);
        }

        [Fact]
        public void ConvertsToMP4AndReadsH264Back()
        {
            string dst = dir.Combine("out.mp4tmp");
            var converter = new MP4ConverterCL();
            var param = new MP4ConverterCL.MP4Param
            {
                VideoMaxWidth = 1920u,
                VideoMaxHeight = 1200u,
                VideoQualityParam = 4096000u,
                AudioEncodeMode = MP4ConverterCL.MP4AudioMode.AAC_128kbps,
            };

            Assert.Equal(0, converter.MJ_Convert(MakeMovie("640x480"), dst, ref param));
            long duration, position;
            converter.MJ_GetDuration(out duration);
            converter.MJ_GetCurrentPosition(out position);
            // After a finished 2 s conversion, duration and position both equal 20,000,000.
            Assert.Equal(20000000L, duration);
            Assert.Equal(duration, position);

            MJpegConverterCL.AVStreamInfo info;
            // The MP4 output is read back with the MJPEG converter's stream reader.
            Assert.Equal(0, new MJpegConverterCL().MJ_GetAVStreamInfo(dst, out info));
            Assert.Equal(MJpegConverterCL.eVideoFormat.eVideoFormat_H264, info.VideoFormat);
            Assert.Equal(MJpegConverterCL.eAudioFormat.eAudioFormat_AAC, info.AudioFormat);
            // 640x480 already fits inside 1920x1200, so the size is kept.
            Assert.Equal(640u, info.VideoWidth);
            Assert.Equal(480u, info.VideoHeight);
            Assert.Equal(16u, info.AudioBitPerSample);

            Assert.Equal((int)MJpegConverterCL.eMJError.MJERR_INPUTFILE_NOT_FOUND, converter.MJ_Convert(dir.Combine("missing.mp4"), dst, ref param));
            // After a failed conversion, the converter also holds a non-empty message.
            Assert.NotEmpty(converter.MJ_GetErrorMessage());
        }
    }
}

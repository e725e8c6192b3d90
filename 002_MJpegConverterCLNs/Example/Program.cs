/*
 * The conversion runs on a thread-pool task so the main thread can poll the same converter for
 * duration and position every 500 ms. The exit code is 2 for bad usage, 1 for a failed conversion
 * and 0 otherwise.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using MJpegConverterCLNs;

namespace MJpegConverterExample
{
    /// <summary>
    /// Converts the movie given on the command line to an MJPEG AVI with MJpegConverterCL, printing
    /// the progress while it runs, then the stream info of the result.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: MJpegConverterExample.exe <movie> [<output.avi>]");
                return 2;
            }
            // Without a second argument the output goes beside the input, so clip.mp4 becomes
            // clip.mjpeg.avi.
            string output = args.Length > 1 ? args[1] : Path.ChangeExtension(args[0], ".mjpeg.avi");
            var converter = new MJpegConverterCL();
            Task<int> convert = Task.Run(() => converter.MJ_Convert(args[0], output, 80, 1280, 800));
            while (!convert.Wait(500))
            {
                long duration, position;
                converter.MJ_GetDuration(out duration);
                converter.MJ_GetCurrentPosition(out position);
                // Duration is checked for 0 so the percentage never divides by zero.
                if (duration > 0)
                {
                    // The code divides by 1e7 to print seconds, so a position of 123456789 shows
                    // as 12.3.
                    Console.WriteLine("{0,3}% ({1:f1} / {2:f1} s)", position * 100 / duration, position / 1e7, duration / 1e7);
                }
            }
            if (convert.Result != 0)
            {
                // A nonzero result is cast to eMJError; a value the enum does not define prints as
                // the bare number.
                Console.Error.WriteLine("conversion failed: {0}", (MJpegConverterCL.eMJError)convert.Result);
                return 1;
            }
            Console.WriteLine("100% -> {0}", output);
            MJpegConverterCL.AVStreamInfo info;
            converter.MJ_GetAVStreamInfo(output, out info);
            // Reflection picks up public fields only, so any properties of AVStreamInfo would not
            // be printed.
            foreach (var field in typeof(MJpegConverterCL.AVStreamInfo).GetFields())
            {
                Console.WriteLine("{0}: {1}", field.Name, field.GetValue(info));
            }
            return 0;
        }
    }
}

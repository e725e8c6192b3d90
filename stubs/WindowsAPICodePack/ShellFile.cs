// Stand-in for Microsoft.WindowsAPICodePack.Shell.ShellFile (not served here): a picture's stored pixel size,
// read with System.Drawing, and a movie's thumbnail, from a frame that ffmpeg takes.
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellFile : IDisposable
    {
        private readonly string _path;
        private readonly Lazy<Size?> _pixelSize;

        private ShellFile(string path)
        {
            _path = path;
            _pixelSize = new Lazy<Size?>(ReadPixelSize);
            Properties = new ShellFileProperties(this);
        }

        public static ShellFile FromFilePath(string path)
        {
            if (!File.Exists(path)) throw new FileNotFoundException("File not found.", path);
            return new ShellFile(Path.GetFullPath(path));
        }

        public ShellFileProperties Properties { get; }

        public ShellThumbnail Thumbnail => new ShellThumbnail(_path);

        // Nothing stays open between reads.
        public void Dispose() { }

        internal uint? Width => _pixelSize.Value.HasValue ? (uint)_pixelSize.Value.Value.Width : (uint?)null;

        internal uint? Height => _pixelSize.Value.HasValue ? (uint)_pixelSize.Value.Value.Height : (uint?)null;

        // The header's size, without validating (decoding) the image data; null when the file is no picture.
        private Size? ReadPixelSize()
        {
            try
            {
                using (var stream = new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var image = Image.FromStream(stream, false, false))
                {
                    return image.Size;
                }
            }
            catch (ArgumentException) { return null; }
            catch (OutOfMemoryException) { return null; }
            catch (ExternalException) { return null; }
        }
    }

    public class ShellFileProperties
    {
        internal ShellFileProperties(ShellFile file) { System = new ShellSystemProperties(file); }

        public ShellSystemProperties System { get; }
    }

    public class ShellSystemProperties
    {
        internal ShellSystemProperties(ShellFile file) { Image = new ShellImageProperties(file); }

        public ShellImageProperties Image { get; }
    }

    public class ShellImageProperties
    {
        private readonly ShellFile _file;

        internal ShellImageProperties(ShellFile file) { _file = file; }

        public ShellProperty<uint?> HorizontalSize => new ShellProperty<uint?>(_file.Width);

        public ShellProperty<uint?> VerticalSize => new ShellProperty<uint?>(_file.Height);
    }

    public class ShellProperty<T>
    {
        internal ShellProperty(T value) { Value = value; }

        public T Value { get; }
    }

    public class ShellThumbnail
    {
        private readonly string _path;

        internal ShellThumbnail(string path) { _path = path; }

        // A frame at 1 s (or else the first frame), loaded whole and frozen; null when ffmpeg gets no frame.
        public BitmapSource BitmapSource
        {
            get
            {
                string png = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
                try
                {
                    // This stub takes a full-size frame with ffmpeg, and gives null when ffmpeg is
                    // not found or yields no frame, since Process.Start's exception is caught
                    // below. The WindowsAPICodePack property asks the Windows shell for a scaled
                    // thumbnail instead.
                    if (!TakeFrame("-ss 1 ", png) && !TakeFrame("", png)) return null;
                    var image = new BitmapImage();
                    image.BeginInit();
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.UriSource = new Uri(png);
                    image.EndInit();
                    image.Freeze();
                    return image;
                }
                catch (Exception) { return null; }
                finally
                {
                    try { File.Delete(png); } catch (IOException) { } catch (UnauthorizedAccessException) { }
                }
            }
        }

        private bool TakeFrame(string seek, string png)
        {
            var info = new ProcessStartInfo("ffmpeg",
                "-nostdin -v error -y " + seek + "-i \"" + _path + "\" -frames:v 1 \"" + png + "\"")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
            };
            using (var process = Process.Start(info))
            {
                process.WaitForExit();
                return process.ExitCode == 0 && File.Exists(png) && new FileInfo(png).Length > 0;
            }
        }
    }
}

using System.Collections.Generic;
using System.IO;
using ContentsManagementApp.Model;
using Xunit;

namespace ContentsManagementApp.Tests
{
    // J53 (and saving, J13/J14): the copy lists run through FileCopyUtil
    public class FileCopyTests
    {
        [Fact]
        public void Copy_CopiesListedFilesSkipsMissingAndReportsDeclaredLength()
        {
            using (var dir = new TestFolder()) {
                string src = dir.Combine("src");
                Directory.CreateDirectory(Path.Combine(src, "MEDIA"));
                File.WriteAllBytes(Path.Combine(src, "MEDIA", "a.avi"), new byte[3 * 1024 * 1024 + 5]);
                File.WriteAllText(Path.Combine(src, "b.xml"), "<b/>");
                string dst = dir.Combine("dst");
                var list = new List<CopyFileItem> {
                    new CopyFileItem(src, dst, "MEDIA\\a.avi"),
                    new CopyFileItem(Path.Combine(src, "b.xml"), Path.Combine(dst, "b.xml"), 100),
                    new CopyFileItem(Path.Combine(src, "missing.xml"), Path.Combine(dst, "missing.xml"), 50),
                };
                var copy = new FileCopyUtil();
                var seen = new List<double>();
                copy.ProgressChanged += (s, e) => seen.Add(copy.Progress);

                copy.Copy(list);

                Assert.Equal(3 * 1024 * 1024 + 5, new FileInfo(Path.Combine(dst, "MEDIA", "a.avi")).Length);
                Assert.Equal("<b/>", File.ReadAllText(Path.Combine(dst, "b.xml")));
                Assert.False(File.Exists(Path.Combine(dst, "missing.xml")));
                Assert.Equal(150, copy.CopiedLength);
                Assert.Equal(1.0, copy.Progress);
                Assert.True(seen.Count > 3);    // also during the large file
                Assert.All(seen, p => Assert.InRange(p, 0.0, 1.0));

                // overwrite false leaves an existing destination as it is
                File.WriteAllText(Path.Combine(src, "b.xml"), "<changed/>");
                new FileCopyUtil().Copy(list, false);
                Assert.Equal("<b/>", File.ReadAllText(Path.Combine(dst, "b.xml")));
            }
        }

        [Fact]
        public void CancelAsync_StopsWithoutThrowing()
        {
            using (var dir = new TestFolder()) {
                File.WriteAllText(dir.Combine("a.txt"), "a");
                File.WriteAllText(dir.Combine("b.txt"), "b");
                var list = new List<CopyFileItem> {
                    new CopyFileItem(dir.Combine("a.txt"), dir.Combine("out", "a.txt"), 1),
                    new CopyFileItem(dir.Combine("b.txt"), dir.Combine("out", "b.txt"), 1),
                };
                var copy = new FileCopyUtil();
                copy.ProgressChanged += (s, e) => copy.CancelAsync();

                copy.Copy(list);

                Assert.True(File.Exists(dir.Combine("out", "a.txt")));
                Assert.False(File.Exists(dir.Combine("out", "b.txt")));
            }
        }
    }
}

/*
 * Builds a small project in a temporary folder and outputs it with ProjectCopyUtil to a second
 * folder that stands for a drive. The first test checks that media, thumbnail and XML reach the
 * drive's projector folder, that AUTOSTART.SFC reaches the drive root, and that a stale movie
 * already on the drive is removed. The second test cancels from the progress event and checks that
 * the drive is left without an auto-start file.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using ContentsManagementApp.Model;
using Xunit;

namespace ContentsManagementApp.Tests
{
    // Outputting a project to a drive copies its projector folder and its auto-start file
    public class OutputProjectTests
    {
        /// <summary>
        /// These relative paths are used both to write the source files and to look them up on the
        /// drive.
        /// </summary>
        static readonly string movie = PlaylistContentsData.CreateContentRelativePath(MediaInfo.Category.Movie, "a.avi");
        static readonly string thumb = PlaylistContentsData.CreateThubmailRelativePath(MediaInfo.Category.Movie, 1);

        // a project with one movie, as the edit screen saves it
        static void MakeProject(string src)
        {
            string srcPj = ProjectFolderManager.GetProjectorFolder(src);
            ProjectFolderManager.CreateProjectFolders(srcPj);
            // The auto-start file sits in the project root, beside the projector folder and not
            // inside it.
            File.WriteAllText(Path.Combine(src, "AUTOSTART.SFC"), "<autostart/>");
            new GroupXml(srcPj).Export(new List<string> { "PJ-A" });
            new PlaylistsXml(srcPj).Export(new ObservableCollection<PlaylistInfo>());
            new CalendarListsXml(srcPj).Export(new ScheduleInfoList());
            // The thumbnail's folder is made here, as the movie file and media list written next
            // need their folders to exist.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(srcPj, thumb)));
            File.WriteAllBytes(Path.Combine(srcPj, movie), new byte[4096]);
            File.WriteAllBytes(Path.Combine(srcPj, thumb), new byte[16]);
            // The media list names exactly the movie and thumbnail written above, so the output's
            // list must hold one entry.
            new MedialistXml(srcPj).Export(new List<MediaInfo> { new MediaInfo(MediaInfo.Category.Movie, 1, movie, thumb, 10, "a.avi", null) });
        }

        [Fact]
        public void OutputProject_CopiesMediaXmlAndAutoStartAndDropsStaleFiles()
        {
            using (var dir = new TestFolder())
            {
                string src = dir.Combine("src");
                MakeProject(src);
                string dst = dir.Combine("drive");
                string dstPj = ProjectFolderManager.GetProjectorFolder(dst);
                Directory.CreateDirectory(Path.Combine(dstPj, "MEDIA", "MOVIE"));
                // A file already on the drive but not in the project must be gone after the
                // output.
                File.WriteAllText(Path.Combine(dstPj, "MEDIA", "MOVIE", "old.avi"), "stale");

                var util = new ProjectCopyUtil();
                // Initialize is called before each OutputProject call in these tests.
                util.Initialize();
                util.OutputProject(src, dst);

                Assert.Equal(4096, new FileInfo(Path.Combine(dstPj, movie)).Length);
                Assert.True(File.Exists(Path.Combine(dstPj, thumb)));
                Assert.Single(new MedialistXml(dstPj).Import());
                Assert.True(File.Exists(Path.Combine(dst, "AUTOSTART.SFC")));
                Assert.False(File.Exists(Path.Combine(dstPj, "MEDIA", "MOVIE", "old.avi")));
                // Progress is counted in thousandths, so a finished output reports 1000.
                Assert.Equal(1000, util.ProgressPermille);
            }
        }

        // a cancelled output leaves the drive without an auto-start file
        [Fact]
        public void OutputProject_CancelledDuringTheCopyWritesNoAutoStart()
        {
            using (var dir = new TestFolder())
            {
                string src = dir.Combine("src");
                MakeProject(src);
                string dst = dir.Combine("drive");
                Directory.CreateDirectory(dst);
                // An older auto-start file is put on the drive first, so the assertion below shows
                // that the cancelled output removes it.
                File.WriteAllText(Path.Combine(dst, "AUTOSTART.SFC"), "<old/>");

                var util = new ProjectCopyUtil();
                util.Initialize();
                util.ProgressChanged += (s, e) =>
                {
                    // Cancels once progress passes 50 thousandths (5%), while the copy is still
                    // running.
                    if (util.ProgressPermille > 50)
                    {
                        util.CancelAsync();
                    }
                };
                // OutputProject is awaited by nothing here and must return normally after the
                // cancel.
                util.OutputProject(src, dst);

                Assert.False(File.Exists(Path.Combine(dst, "AUTOSTART.SFC")));
            }
        }
    }
}

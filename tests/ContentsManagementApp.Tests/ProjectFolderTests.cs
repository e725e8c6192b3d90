/*
 * Checks that one ProjectFolderManager builds the project's temp folder tree, keeps a second
 * manager on the same path from building it, and removes the tree again. Everything runs inside a
 * TestFolder, which is deleted afterwards.
 */
using System.IO;
using ContentsManagementApp.Model;
using Xunit;

namespace ContentsManagementApp.Tests
{
    public class ProjectFolderTests
    {
        // Opening a project makes the hidden, locked temp folder with the project's folders
        [Fact]
        public void CreateLockedTempFolder_MakesFoldersAndLocksTheProject()
        {
            using (var dir = new TestFolder())
            {
                var project = new ProjectFolderManager("Show", dir.Combine("Show"));
                project.CreateLockedTempFolder();

                Assert.True(Directory.Exists(Path.Combine(project.TempProjectorFolder, "CONFIG")));
                Assert.True(Directory.Exists(Path.Combine(project.TempProjectorFolder, "MEDIA", "MOVIE")));
                Assert.True(Directory.Exists(Path.Combine(project.TempProjectorFolder, "MEDIA", "PICTURE")));

                var second = new ProjectFolderManager("Show", dir.Combine("Show"));
                // The first manager still holds the folder here. ThrowsAny accepts IOException or
                // any subtype of it, so the test does not fix which one the second attempt raises.
                Assert.ThrowsAny<IOException>(() => second.CreateLockedTempFolder());

                project.DeleteTempFolder();
                Assert.False(Directory.Exists(project.TempProjectorFolder));
            }
        }
    }
}

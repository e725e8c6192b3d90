/*
 * Tests CreateProjectManager's three static checks, each returning true or false and giving a
 * message id through an out parameter, against a temporary folder. The path check is run once
 * before and once after a folder with the project's name is made.
 */
using System.IO;
using ContentsManagementApp.Model;
using Xunit;

namespace ContentsManagementApp.Tests
{
    // The checks the new-project page and the copy dialog run before a project folder is made
    public class CreateProjectTests
    {
        [Fact]
        public void Checks_RefuseMissingFolderBadNameAndExistingProject()
        {
            using (var dir = new TestFolder())
            {
                string id;
                Assert.True(CreateProjectManager.SaveFolderPathCheck(dir.Path, out id));
                Assert.False(CreateProjectManager.SaveFolderPathCheck(dir.Combine("none"), out id));
                Assert.Equal("COMMON_ERROR_MESSAGE_TARGET_FOLDER_NOT_FOUND", id);

                Assert.True(CreateProjectManager.ProjectNameCheck("Show 1", out id));
                Assert.False(CreateProjectManager.ProjectNameCheck("a:b", out id));
                // A name of only spaces is refused too, and the id asserted next is the one this
                // last call set.
                Assert.False(CreateProjectManager.ProjectNameCheck("  ", out id));
                Assert.Equal("CREATE_PROJECT_ERROR_MESSAGE_BODY_NAME_INVALID", id);

                Assert.True(CreateProjectManager.ProjectPathCheck(dir.Path, "Show 1", out id));
                Directory.CreateDirectory(dir.Combine("Show 1"));
                Assert.False(CreateProjectManager.ProjectPathCheck(dir.Path, "Show 1", out id));
                Assert.Equal("CREATE_PROJECT_ERROR_MESSAGE_BODY_PROJECT_EXISTS", id);
                // A 260-character project name is refused, with no id checked.
                Assert.False(CreateProjectManager.ProjectPathCheck(dir.Path, new string('x', 260), out id));
            }
        }
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using ContentsManagementApp.Model;
using Xunit;

namespace ContentsManagementApp.Tests
{
    // Connecting to a network projector before an upload, against the projector stand-in on 127.0.0.1
    public class ProjectorUploadTests
    {
        /// <summary>
        /// Starts stubs/Projector on a free port and gives the address to type in the program
        /// </summary>
        private sealed class StandInProjector : IDisposable
        {
            /// <summary>
            /// The process is kept so that Dispose can kill it. The nested usings end it before the
            /// TestFolder holding its pj folder is deleted.
            /// </summary>
            private readonly Process process;
            public string Address { get; }

            public StandInProjector(TestFolder dir, params string[] options)
            {
                // Projector.exe is looked for in the test run's base directory, next to the test
                // assembly.
                string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Projector.exe");
                // The exe and folder paths are quoted so that paths with spaces stay single
                // arguments. Any options follow --folder, separated by spaces.
                var info = new ProcessStartInfo("mono", "\"" + exe + "\" --folder \"" + dir.Combine("pj") + "\" " + string.Join(" ", options))
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                };
                process = Process.Start(info);
                // ReadLine blocks until the process prints its first line, so the constructor does
                // not return before then.
                string line = process.StandardOutput.ReadLine();
                Address = line.Substring(line.IndexOf("127.0.0.1", StringComparison.Ordinal)).TrimEnd('/');
            }

            public void Dispose()
            {
                process.Kill();
                // Waiting after Kill ensures the process has ended before the enclosing TestFolder
                // is disposed.
                process.WaitForExit();
            }
        }

        private static NetworkProjectorInfo Target(StandInProjector pj, string password = "admin")
        {
            // Only the password varies between tests; the name, address and user are always the
            // same.
            return new NetworkProjectorInfo("PJ", pj.Address, "user", password);
        }

        [Fact]
        public async Task ConnectionProjector_LogsInWithDigest()
        {
            using (var dir = new TestFolder())
            using (var pj = new StandInProjector(dir))
            {
                var manager = new ProjectorConectionManager();
                Assert.True(await manager.ConnectionProjector(Target(pj)));
            }
        }

        [Fact]
        public async Task Refusals_WrongPasswordPowerOffAndSignageOff()
        {
            using (var dir = new TestFolder())
            {
                // Each refusal gets its own process and manager, one after another, all inside the
                // same TestFolder and therefore the same pj folder.
                using (var pj = new StandInProjector(dir))
                {
                    Assert.False(await new ProjectorConectionManager().ConnectionProjector(Target(pj, "wrong")));
                }
                using (var pj = new StandInProjector(dir, "--power-off"))
                {
                    var ex = await Assert.ThrowsAsync<ProjectorConectionManager.ProjectorConnectionException>(
                        () => new ProjectorConectionManager().ConnectionProjector(Target(pj)));
                    Assert.Equal(ProjectorConectionManager.ConnectionExceptionStatus.PowerOFF, ex.connectionExceptionStatus);
                }
                using (var pj = new StandInProjector(dir, "--signage-off"))
                {
                    var ex = await Assert.ThrowsAsync<ProjectorConectionManager.ProjectorConnectionException>(
                        () => new ProjectorConectionManager().ConnectionProjector(Target(pj)));
                    Assert.Equal(ProjectorConectionManager.ConnectionExceptionStatus.SignageOFF, ex.connectionExceptionStatus);
                }
            }
        }
    }
}

/*
 * Gives each test a new, uniquely named folder under the system temp path. The folder is created
 * in the constructor and deleted with all its contents on Dispose.
 */
using System;
using System.IO;
using Xunit;

// Mono がテストクラスを同時に始めるとクラッシュする（SIGSEGV）ので、テストクラスを順に走らせる
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ContentsManagementApp.Tests
{
    /// <summary>
    /// テストごとの一時フォルダ（Dispose で消す）
    /// </summary>
    public sealed class TestFolder : IDisposable
    {
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "cma-test-" + Guid.NewGuid().ToString("N"));

        public TestFolder()
        {
            Directory.CreateDirectory(Path);
        }

        public string Combine(params string[] parts)
        {
            return System.IO.Path.Combine(Path, System.IO.Path.Combine(parts));
        }

        public void Dispose()
        {
            // An IOException during delete, such as a file still held open, is swallowed so that
            // cleanup does not fail the test.
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }
}

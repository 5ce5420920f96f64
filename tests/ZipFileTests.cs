/*
 * Exercises ZipFile on a package in a fresh temporary folder per test instance, created in the
 * constructor and deleted with its contents in Dispose. Most tests write with one ZipFile, dispose
 * it and open another to read.
 */
using System;
using System.IO;
using System.Text;
using com.sap.nw.nwbc.uiutil.implementation;
using Xunit;

namespace UiUtil.Tests
{
    public class ZipFileTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "zip-test-" + Guid.NewGuid().ToString("N"));
        private readonly string _zip;

        public ZipFileTests()
        {
            Directory.CreateDirectory(_folder);
            _zip = Path.Combine(_folder, "package.zip");
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void WrittenContentAndFilesAreReadBackByNameAndWildcard()
        {
            var log = Path.Combine(_folder, "trace 1.log");
            File.WriteAllText(log, "log lines");
            using (var zip = new ZipFile(_zip))
            {
                zip.AddContent("hello", "notes.txt", null, true);
                // Stored as "trace 1.log" in the folder "logs".
                zip.AddFile(log, "logs", false);
            }

            using (var zip = new ZipFile(_zip))
            {
                Assert.Equal("hello", zip.GetContentFromPackage("notes.txt"));
                // The pattern and later "Trace_1.log" still find "trace 1.log", so lookups ignore
                // case and let '_' stand for the space, while "?" matches the "1".
                Assert.Equal("log lines", zip.GetContentFromPackageWithWildcard("TRACE_?.*"));
                Assert.True(zip.ContainsFile("Trace_1.log"));
                Assert.True(zip.ContainsFolder("logs"));
                // Folder names must match whole; "log" does not match "logs".
                Assert.False(zip.ContainsFolder("log"));
                Assert.Equal(new[] { "logs" }, zip.GetAllDirectoryNames());
                // A missing part gives an empty string, and WriteToFileFromPackage gives false
                // rather than throwing.
                Assert.Equal("", zip.GetContentFromPackage("missing.txt"));
                Assert.False(zip.WriteToFileFromPackage(Path.Combine(_folder, "missing.txt")));
            }
        }

        [Fact]
        public void OnePartIsWrittenOutAndAllAreExtracted()
        {
            using (var zip = new ZipFile(_zip))
            {
                zip.AddContent("a", "a.txt", "x", false);
                zip.AddContent("b", "b.txt", null, false);
            }

            var target = Path.Combine(_folder, "b.txt");
            var extracted = Path.Combine(_folder, "all");
            var report = new StringBuilder();
            using (var zip = new ZipFile(_zip))
            {
                // The file name of target, "b.txt", selects the part; its folder is where the part
                // is written.
                Assert.True(zip.WriteToFileFromPackage(target));
                zip.ExtractAllFiles(extracted, report);
            }

            Assert.Equal("b", File.ReadAllText(target));
            Assert.Equal("a", File.ReadAllText(Path.Combine(extracted, "x", "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(extracted, "b.txt")));
            // The report names each extracted part by its path inside the package, with a
            // backslash.
            Assert.Contains("Extracted x\\a.txt", report.ToString());
        }

        [Fact]
        public void AddingTheSameNameTwiceKeepsTheFirst()
        {
            using (var zip = new ZipFile(_zip))
            {
                zip.AddContent("first", "same.txt", null, false);
                // The second add under "same.txt" is ignored, and the first content is readable
                // from the same open instance.
                zip.AddContent("second", "same.txt", null, false);

                Assert.Equal("first", zip.GetContentFromPackage("same.txt"));
            }
        }
    }
}

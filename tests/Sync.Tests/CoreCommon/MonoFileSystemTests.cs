/*
 * Tests MonoFileSystem's path helpers and its move and copy operations in a temporary root that
 * the constructor creates and Dispose deletes. One test covers the subfolder check, one covers
 * moves onto the same path or onto a path differing only in case, one covers names and parents
 * taken from a path as given, and one covers a folder copy with progress reporting.
 */
using System;
using System.IO;
using Sync.Desktop.Core.Common.IO.Impl;
using Xunit;

namespace Sync.Tests.CoreCommon
{
    public class MonoFileSystemTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "corecommon-fs-" + Guid.NewGuid().ToString("N"));
        private readonly MonoFileSystem fileSystem = new MonoFileSystem();

        public MonoFileSystemTests()
        {
            Directory.CreateDirectory(root);
        }

        [Fact]
        public void SubfolderTestWalksUpWholeSegments()
        {
            var data = Path.Combine(root, "data");

            Assert.True(fileSystem.IsSubfolderOrEqual(data, Path.Combine(data, "a", "b")));
            Assert.True(fileSystem.IsSubfolderOrEqual(data, data));
            // "database" begins with the same letters as "data" but is a sibling folder; the check
            // compares whole segments, so it gives false.
            Assert.False(fileSystem.IsSubfolderOrEqual(data, Path.Combine(root, "database")));
        }

        [Fact]
        public void MoveOntoTheSamePathLeavesTheFileAndMoveToAnotherCaseRenamesAFileOrFolder()
        {
            var file = Path.Combine(root, "a.txt");
            File.WriteAllText(file, "x");

            // Moving a file onto its own path must leave the file where it is.
            fileSystem.MoveFile(file, file, false);
            Assert.True(File.Exists(file));

            // A rename that changes only case must leave exactly one file, listed with the new
            // case, not a copy beside the old one.
            fileSystem.MoveFile(file, Path.Combine(root, "A.TXT"), false);
            Assert.Equal(new[] { "A.TXT" }, Array.ConvertAll(Directory.GetFiles(root), Path.GetFileName));

            Directory.CreateDirectory(Path.Combine(root, "sub"));
            // The same case-only rename is expected to work for a folder.
            fileSystem.MoveFolder(Path.Combine(root, "sub"), Path.Combine(root, "Sub"));
            Assert.Equal(new[] { "Sub" }, Array.ConvertAll(Directory.GetDirectories(root), Path.GetFileName));
        }

        [Fact]
        public void NormalizedNamesAndParentsComeFromThePathAsGiven()
        {
            var file = Path.Combine(root, "sub", "b.txt");

            // An absolute path built with Path.Combine is expected to come back unchanged.
            Assert.Equal(file, fileSystem.NormalizePath(file));
            Assert.Equal("b.txt", fileSystem.GetFileSystemEntryName(file));
            Assert.Equal(Path.Combine(root, "sub"), fileSystem.GetParentFolderPath(file));
        }

        [Fact]
        public void CopyFolderWithProgressCreatesTheDestinationFolder()
        {
            var source = Path.Combine(root, "source");
            Directory.CreateDirectory(source);
            File.WriteAllText(Path.Combine(source, "a.txt"), "a");
            var destination = Path.Combine(root, "destination");
            var copiedFiles = 0;

            // The destination does not exist beforehand; the callback reports bytes and a file
            // count for each step, and the test sums the file counts, here to 1 for the single
            // file.
            fileSystem.CopyFolder(source, destination, true, (bytes, files) => copiedFiles += files);

            Assert.Equal(1, copiedFiles);
            Assert.Equal("a", File.ReadAllText(Path.Combine(destination, "a.txt")));
        }

        public void Dispose()
        {
            // No existence check is needed because the constructor always creates root.
            Directory.Delete(root, true);
        }
    }
}

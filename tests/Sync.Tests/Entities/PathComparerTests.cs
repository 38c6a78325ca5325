/*
 * Checks path equality. ServerPath ignores case but not Unicode normalization, while LocalPath of
 * both macOS kinds ignores both. A sync-folder ServerPath carries its owner's identity to the
 * paths appended under it.
 */
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Xunit;

namespace Sync.Tests.Entities
{
    public class PathComparerTests
    {
        /// <summary>
        /// Composed is é as the single code point U+00E9; Decomposed is e followed by the combining
        /// acute accent U+0301.
        /// </summary>
        private const string Composed = "caf\u00e9";
        private const string Decomposed = "cafe\u0301";

        [Fact]
        public void ServerPathsCompareIgnoringCaseButNotNormalization()
        {
            Assert.True(new ServerPath("/Ab/CD/e") == new ServerPath("/ab/cd/E"));
            Assert.Equal(new ServerPath("/Ab/CD/e").GetHashCode(), new ServerPath("/ab/cd/E").GetHashCode());
            Assert.True(new ServerPath("/ab/cd/e") != new ServerPath("/ab/cd/f"));
            Assert.True(new ServerPath("/ab/cd") == new ServerPath("/AB/cd/e").Parent);
            // The paths differ in depth even though the repeated segment matches.
            Assert.True(new ServerPath("/ab") != new ServerPath("/ab/ab"));
            Assert.True(new ServerPath("/ab/" + Composed) != new ServerPath("/ab/" + Decomposed));
        }

        [Theory]
        [InlineData(LocalPathKind.OsxApfs)]
        [InlineData(LocalPathKind.OsxHfsPlus)]
        public void OsxLocalPathsCompareIgnoringCaseAndNormalization(LocalPathKind kind)
        {
            var composed = LocalPath.Create("/Users/Ann/" + Composed, kind);
            // Uppercasing the decomposed form changes the letters but leaves the combining mark,
            // so this path differs from the other in both case and normalization.
            var decomposed = LocalPath.Create("/users/ann/" + Decomposed.ToUpperInvariant(), kind);

            Assert.True(composed == decomposed);
            Assert.Equal(composed.GetHashCode(), decomposed.GetHashCode());
            // Without the accent the name differs, so the paths must not compare equal.
            Assert.True(composed != LocalPath.Create("/Users/Ann/cafe", kind));
        }

        [Fact]
        public void FileSpacePathCarriesItsOwnerIdentity()
        {
            var owner = new GuidIdentity(System.Guid.NewGuid());

            var syncFolder = ServerPath.CreateSyncFolderPath(owner);

            Assert.True(syncFolder.IsSyncFolder);
            // Appending segments keeps the owner identity of the sync-folder path.
            Assert.Equal<Identity>(owner, syncFolder.Append("a", "b").Identity);
        }
    }
}

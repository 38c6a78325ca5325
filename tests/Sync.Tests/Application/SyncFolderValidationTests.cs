/*
 * Checks three sync-folder validation rules against real folders under a temp root. The
 * prohibited-desktop rule is given a resolver that knows only the Desktop folder. The empty-target
 * and path-available rules use MonoFileSystem. The cases cover paths inside, above and beside the
 * desktop, a move target that is missing, empty or non-empty, and a creation check that must leave
 * no folder behind.
 */
using System;
using System.IO;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Application.Impl.SyncLocationValidationRules;
using Sync.Desktop.Core.Common.IO.Impl;
using Sync.Desktop.Core.Items;
using Xunit;
using Path = System.IO.Path;

namespace Sync.Tests.Application
{
    public class SyncFolderValidationTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "app-validation-" + Guid.NewGuid().ToString("N"));
        private readonly MonoFileSystem fileSystem = new MonoFileSystem();

        public SyncFolderValidationTests()
        {
            Directory.CreateDirectory(root);
        }

        [Fact]
        public void TheDesktopFolderItsContentAndItsAncestorsAreProhibited()
        {
            var desktop = Path.Combine(root, "home", "Desktop");
            // The desktop folder is never created on disk, so this rule is judged on the paths
            // alone.
            var rule = new ProhibitedDesktopFoldersValidationRule(new DesktopOnlyResolver(LocalPath.Create(desktop)));

            // A folder inside the desktop is rejected, and so is an ancestor of it. A sibling
            // under the same home is accepted.
            Assert.False(rule.IsValid(LocalPath.Create(Path.Combine(desktop, "Sync"))));
            Assert.False(rule.IsValid(LocalPath.Create(Path.Combine(root, "home"))));
            Assert.True(rule.IsValid(LocalPath.Create(Path.Combine(root, "home", "Sync"))));
        }

        [Fact]
        public void AMoveTargetMustBeMissingOrEmpty()
        {
            var rule = new TargetFolderEmptyValidationRule(fileSystem);
            var target = Path.Combine(root, "target");

            // A target that does not exist yet counts as valid, as does one that exists but is
            // empty. One file inside makes it invalid.
            Assert.True(rule.IsValid(LocalPath.Create(target)));
            Directory.CreateDirectory(target);
            Assert.True(rule.IsValid(LocalPath.Create(target)));
            File.WriteAllText(Path.Combine(target, "a.txt"), "x");
            Assert.False(rule.IsValid(LocalPath.Create(target)));
        }

        [Fact]
        public void CheckingThatAFolderCanBeCreatedLeavesNothingBehind()
        {
            var rule = new SyncFolderPathAvailableValidationRule(fileSystem);
            var syncFolder = Path.Combine(root, "Sync");

            // The rule may try creating the folder, but a valid result must not leave it on disk.
            Assert.True(rule.IsValid(LocalPath.Create(syncFolder)));
            Assert.False(Directory.Exists(syncFolder));
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Returns the given path only for the Desktop name and null for every other name. Its
        /// other members throw, so the test fails if the rule calls any of them.
        /// </summary>
        private sealed class DesktopOnlyResolver : ITopLevelFolderResolver
        {
            private readonly LocalPath desktop;

            public DesktopOnlyResolver(LocalPath desktop)
            {
                this.desktop = desktop;
            }

            public LocalPath GetTopLevelFolderLocalPath(TopLevelFoldersName topLevelFoldersName)
            {
                return topLevelFoldersName == TopLevelFoldersName.Desktop ? desktop : null;
            }

            public string GetTopLevelFolderDisplayName(TopLevelFoldersName topLevelFoldersName)
            {
                throw new NotSupportedException();
            }

            public ServerPath GetToplevelFolderServerPath(TopLevelFoldersName topLevelFoldersName)
            {
                throw new NotSupportedException();
            }

            public string GetUnvalidatedTopLevelFolderLocalPath(TopLevelFoldersName topLevelFoldersName)
            {
                throw new NotSupportedException();
            }
        }
    }
}

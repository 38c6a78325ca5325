/*
 * Checks FolderPolicyRuleSet: the transform to a target holds only the folders whose sync state
 * changes, folder names are matched ignoring case, and a folder marked unsynced counts the same as
 * a folder with no rule.
 */
using System.Linq;
using Sync.Common.Entities.Policies.Rules;
using Xunit;

namespace Sync.Tests.Entities
{
    public class FolderPolicyRuleSetTests
    {
        [Fact]
        public void TransformNamesOnlyFoldersWhoseSyncStateChanges()
        {
            var current = new FolderPolicyRuleSet(new FolderPolicyRule("Music", true), new FolderPolicyRule("Videos", false), new FolderPolicyRule("Desktop", true));
            // Traced: Music true to music false changes; Videos false to no rule is unchanged;
            // Desktop stays true; Pictures goes from no rule to true. That gives two rules.
            var target = new FolderPolicyRuleSet(new FolderPolicyRule("music", false), new FolderPolicyRule("Pictures", true), new FolderPolicyRule("Desktop", true));

            // Keys are lowercased because the returned rule may carry either set's spelling of the
            // name.
            var changes = current.GetTransformTo(target).GetPolicyRules().ToDictionary(r => r.RelativePath.ToLowerInvariant(), r => r.IsSynced);

            Assert.Equal(2, changes.Count);
            Assert.False(changes["music"]);
            Assert.True(changes["pictures"]);
        }

        [Fact]
        public void NormalizedSetsTreatUnsyncedRuleAsNoRule()
        {
            var withUnsynced = new FolderPolicyRuleSet(new FolderPolicyRule("Music", true), new FolderPolicyRule("Videos", false));
            var without = new FolderPolicyRuleSet(new FolderPolicyRule("MUSIC", true));

            // The raw sets differ, but normalizing drops the unsynced Videos rule and ignores the
            // case of MUSIC, so the normalized sets are equal.
            Assert.NotEqual(withUnsynced, without);
            Assert.True(withUnsynced.GetNormalizedRuleSet() == without.GetNormalizedRuleSet());
            Assert.False(withUnsynced.IsFolderSynced("Videos"));
        }
    }
}

/*
 * Turns schedule policy rules into two lookups, one keyed by file extension and one by path
 * wildcard, and answers which schedule applies to a file or folder and whether it should be
 * skipped. The constructor copies each rule's schedule into a FileExtensionScheduleSet per
 * extension and a PathFilterScheduleSet per wildcard. Each PathFilterScheduleSet compiles its
 * wildcard into a file regex and a folder regex once. Queries return null when nothing matches and
 * the matched schedule array otherwise, and an empty array is read as "ignore". Equality and
 * hashing use the two lookups, while ToString and GetPolicyRules use the original rule list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils;
using Sync.Common.Utils.Collections;
using Sync.Common.Utils.Extensions;

namespace Sync.Common.Entities.Policies.Rules
{
    public sealed class SchedulePolicyRuleSet : IRuleSet<SchedulePolicyRule>, IEquatable<SchedulePolicyRuleSet>
    {
        /// <summary>
        /// Kept as given for GetPolicyRules, IsEmpty and ToString; queries use only the two maps
        /// below.
        /// </summary>
        private readonly List<SchedulePolicyRule> scheduleRules;
        /// <summary>
        /// One entry per extension, with keys compared by the same comparer the entry's IsMatch
        /// uses.
        /// </summary>
        private readonly Dictionary<string, FileExtensionScheduleSet> fileExtensionSchedules = new Dictionary<string, FileExtensionScheduleSet>(UnicodeStringComparer.NormalizedIgnoreCase);
        private readonly Dictionary<string, PathFilterScheduleSet> pathFilterSchedules = new Dictionary<string, PathFilterScheduleSet>(UnicodeStringComparer.NormalizedIgnoreCase);

        public SchedulePolicyRuleSet(Policy policy)
            : this(policy.GetRules<SchedulePolicyRule>())
        {
        }

        public SchedulePolicyRuleSet(params SchedulePolicyRule[] policyRules)
            : this((IEnumerable<SchedulePolicyRule>)policyRules)
        {
        }

        public SchedulePolicyRuleSet(IEnumerable<SchedulePolicyRule> policyRules)
        {
            Guard.NotNull(policyRules, nameof(policyRules));

            // Materialized once, so the input sequence is enumerated a single time and later
            // changes to the caller's collection do not show here.
            scheduleRules = policyRules.ToList();

            foreach (var scheduleRule in scheduleRules)
            {
                foreach (var extension in scheduleRule.Extensions)
                {
                    // Indexer assignment, not Add: when two rules name the same extension, the
                    // later rule replaces the earlier one instead of throwing. Each entry gets its
                    // own copy of the schedule.
                    fileExtensionSchedules[extension] = new FileExtensionScheduleSet(extension, scheduleRule.Schedule.ToArray());
                }

                // Blank wildcards are dropped here because PathFilterScheduleSet's guard rejects
                // them; extensions get no such filter.
                foreach (var wildcard in scheduleRule.Filters.Where(f => !string.IsNullOrWhiteSpace(f)))
                {
                    pathFilterSchedules[wildcard] = new PathFilterScheduleSet(wildcard, scheduleRule.Schedule.ToArray());
                }
            }
        }

        public bool IsEmpty => scheduleRules.Count == 0;

        public static bool operator ==(SchedulePolicyRuleSet left, SchedulePolicyRuleSet right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(SchedulePolicyRuleSet left, SchedulePolicyRuleSet right)
        {
            return !Equals(left, right);
        }

        public IEnumerable<SchedulePolicyRule> GetPolicyRules()
        {
            return scheduleRules;
        }

        public string[] GetEffectiveScheduleForExtension(string extension)
        {
            Guard.NotNullOrEmpty(extension, nameof(extension));

            // A linear scan with IsMatch, which uses the same comparer as the map's keys. At most
            // one key can match, so the result equals a keyed lookup.
            foreach (var schedule in fileExtensionSchedules.Keys.Where(schedule => fileExtensionSchedules[schedule].IsMatch(extension)))
            {
                return fileExtensionSchedules[schedule].Schedules;
            }

            // Null means no rule covers the extension, which callers must keep apart from an empty
            // schedule.
            return null;
        }

        public string[] GetEffectiveScheduleForPathFilters(ServerPath path, bool isFolder)
        {
            Guard.NotNull(path, nameof(path));

            // Wildcards are tried in the map's enumeration order and the first match wins, so when
            // several overlap the chosen schedule depends on that order.
            foreach (var schedule in pathFilterSchedules.Keys)
            {
                // The tested string is "/" plus the path's segments relative to
                // path.GetAncestorPath(1), joined with "/"; it does not depend on the wildcard.
                var pathString = "/" + string.Join("/", path.GetRelativePathSegments(path.GetAncestorPath(1)));

                if (pathFilterSchedules[schedule].IsMatch(pathString, isFolder))
                {
                    return pathFilterSchedules[schedule].Schedules;
                }
            }

            return null;
        }

        public bool ShouldIgnoreExtension(string extension)
        {
            Guard.NotNullOrEmpty(extension, nameof(extension));

            var schedule = GetEffectiveScheduleForExtension(extension);

            // Null (no rule) means keep; only an explicitly empty schedule means ignore. Example:
            // a rule listing extension "tmp" with no schedule entries makes this return true for
            // "tmp", while an extension no rule names returns false.
            return schedule != null && schedule.Length == 0;
        }

        public bool ShouldIgnorePath(ServerPath path, bool isFolder)
        {
            Guard.NotNull(path, nameof(path));

            var schedule = GetEffectiveScheduleForPathFilters(path, isFolder);

            // Same rule as ShouldIgnoreExtension, applied to the first matching path wildcard.
            return schedule != null && schedule.Length == 0;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((SchedulePolicyRuleSet)obj);
        }

        public override int GetHashCode()
        {
            unchecked 
            {
                var hashCode = 0;

                // Starting from 0, the first step leaves just the extension map's hash, and the
                // second multiplies by 397 before mixing in the path map. scheduleRules is left
                // out, matching Equals.
                hashCode = (hashCode * 397) ^ DictionaryEqualityComparer.GetHashCode(fileExtensionSchedules);
                hashCode = (hashCode * 397) ^ DictionaryEqualityComparer.GetHashCode(pathFilterSchedules);

                return hashCode;
            }
        }

         public override string ToString()
        {
            return string.Join(", ", scheduleRules);
        }

        public bool Equals(SchedulePolicyRuleSet other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Two sets built from different rule lists are equal when they produce the same
            // extension and wildcard maps, for example after a later rule overrode an earlier
            // duplicate.
            return DictionaryEqualityComparer.Equals(fileExtensionSchedules, other.fileExtensionSchedules) &&
                   DictionaryEqualityComparer.Equals(pathFilterSchedules, other.pathFilterSchedules);
        }

        #region Nested Type: FileExtensionScheduleSet

        private sealed class FileExtensionScheduleSet : IEquatable<FileExtensionScheduleSet>
        {
            private static readonly UnicodeStringComparer ExtensionComparer = UnicodeStringComparer.NormalizedIgnoreCase;
            private static readonly CollectionEqualityComparer<string> ScheduleSetComparer = new CollectionEqualityComparer<string>(StringComparer.OrdinalIgnoreCase);

            public FileExtensionScheduleSet(string extension, string[] scheduleForExtension)
            {
                Guard.NotNullOrWhitespace(extension, nameof(extension));
                Guard.NotNull(scheduleForExtension, nameof(scheduleForExtension));

                Extension = extension;
                Schedules = scheduleForExtension;
            }

            public string Extension { get; }

            public string[] Schedules { get; }

            public static bool operator ==(FileExtensionScheduleSet left, FileExtensionScheduleSet right)
            {
                return Equals(left, right);
            }

            public static bool operator !=(FileExtensionScheduleSet left, FileExtensionScheduleSet right)
            {
                return !Equals(left, right);
            }

            public bool IsMatch(string extension)
            {
                return ExtensionComparer.Equals(Extension, extension);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (ReferenceEquals(this, obj))
                {
                    return true;
                }

                if (obj.GetType() != GetType())
                {
                    return false;
                }

                return Equals((FileExtensionScheduleSet)obj);
            }

            public bool Equals(FileExtensionScheduleSet other)
            {
                if (other == null)
                {
                    return false;
                }

                if (ReferenceEquals(this, other))
                {
                    return true;
                }

                // The extension is compared with the normalizing comparer used for matching, and
                // the schedules with an ordinal case-insensitive collection comparer.
                return ExtensionComparer.Equals(Extension, other.Extension) &&
                       ScheduleSetComparer.Equals(Schedules, other.Schedules);
            }

            public override int GetHashCode()
            {
                unchecked 
                {
                    var hashCode = 0;

                    hashCode = (hashCode * 397) ^ ExtensionComparer.GetHashCode(Extension);
                    hashCode = (hashCode * 397) ^ (Schedules != null ? ScheduleSetComparer.GetHashCode(Schedules) : 0);

                    return hashCode;
                }
            }
        }

        #endregion

        #region Nested Type: PathFilterScheduleSet

        /// <summary>
        /// Pairs one wildcard with its schedule and the two regexes compiled from it; equality uses
        /// the wildcard text, not the regexes.
        /// </summary>
        private sealed class PathFilterScheduleSet : IEquatable<PathFilterScheduleSet>
        {
            private static readonly UnicodeStringComparer WildcardComparer = UnicodeStringComparer.NormalizedIgnoreCase;
            private static readonly CollectionEqualityComparer<string> ScheduleSetComparer = new CollectionEqualityComparer<string>(StringComparer.OrdinalIgnoreCase);

            private readonly string wildcard;

            public PathFilterScheduleSet(string wildcard, string[] schedules)
            {
                Guard.NotNullOrWhitespace(wildcard, nameof(wildcard));
                Guard.NotNull(schedules, nameof(schedules));

                RegexSet = BuildRegexSetByWildcard(wildcard);
                Schedules = schedules;
                this.wildcard = wildcard;
            }

            public RegexSet RegexSet { get; }

            public string[] Schedules { get; }

            public static bool operator ==(PathFilterScheduleSet left, PathFilterScheduleSet right)
            {
                return Equals(left, right);
            }

            public static bool operator !=(PathFilterScheduleSet left, PathFilterScheduleSet right)
            {
                return !Equals(left, right);
            }

            public bool IsMatch(string path, bool isFolder)
            {
                Guard.NotNullOrEmpty(path, nameof(path));

                // Folders and files get different regexes because a trailing-slash wildcard builds
                // a different pattern for each.
                var regex = isFolder ? RegexSet.FolderRegex : RegexSet.FileRegex;
                // The path is brought to Unicode form C, as the wildcard was when its pattern was
                // built, so composed and decomposed spellings of one name compare alike. If
                // normalization fails, the raw path is used.
                var normalized = path.TryNormalize(NormalizationForm.FormC, out var normalizedString) ? normalizedString : path;

                return regex.IsMatch(normalized);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (ReferenceEquals(this, obj))
                {
                    return true;
                }

                if (obj.GetType() != GetType())
                {
                    return false;
                }

                return Equals((PathFilterScheduleSet)obj);
            }

            public bool Equals(PathFilterScheduleSet other)
            {
                if (other == null)
                {
                    return false;
                }

                if (ReferenceEquals(this, other))
                {
                    return true;
                }

                return WildcardComparer.Equals(wildcard, other.wildcard) &&
                       ScheduleSetComparer.Equals(Schedules, other.Schedules);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    var hashCode = 0;

                    hashCode = (hashCode * 397) ^ WildcardComparer.GetHashCode(wildcard);
                    hashCode = (hashCode * 397) ^ ((Schedules != null) ? ScheduleSetComparer.GetHashCode(Schedules) : 0);

                    return hashCode;
                }
            }

            private static RegexSet BuildRegexSetByWildcard(string filter)
            {
                // The ":star:" placeholder keeps the text produced for "**" from being hit by the
                // single-star replacement. As a result, "**" becomes ".*" (any text, slashes
                // included) and "*" becomes "[^\/]*" (text within one segment). A leading escaped
                // slash becomes "^\/", anchoring rooted wildcards at the start; wildcards that
                // don't start with "/" can match anywhere in the path.
                var pattern = (filter.TryNormalize(NormalizationForm.FormC, out var normalizedFilter) ? normalizedFilter : filter).TrimEnd('/')
                    .EscapeSymbols("\\/+?[](){}$^.").Replace("**", ".:star:").Replace("*", "[^\\/]:star:").Replace(":star:", "*")
                    .ReplaceLeading("\\/", "^\\/");

                var folderPattern = pattern;
                var filePattern = pattern;

                // Tested on the untrimmed filter, where a trailing slash means a folder. Files
                // then need at least one more segment after it, and the folder matches itself or
                // anything below it. Example: "/docs/" yields file pattern "^\/docs\/[^\/]+" and
                // folder pattern "^\/docs((\/.*)|$)", so "/docs" matches as a folder but not as a
                // file, and "/docs2" matches neither.
                if (filter.EndsWith("/"))
                {
                    filePattern += "\\/[^\\/]+";
                    folderPattern += "((\\/.*)|$)";
                }
                else if (!filter.EndsWith("*"))
                {
                    // Without a trailing slash or star, the same boundary suffix goes on both
                    // patterns, so "/docs" matches "/docs" and everything under it but not
                    // "/docs2". A wildcard ending in "*" gets no suffix, and the match may stop
                    // mid-segment.
                    filePattern += "((\\/.*)|$)";
                    folderPattern += "((\\/.*)|$)";
                }

                return new RegexSet(filePattern, folderPattern);
            }
        }

        #endregion

        #region Nested Type: RegexSet

        private sealed class RegexSet
        {
            public RegexSet(string filePattern, string folderPattern)
            {
                Guard.NotNullOrEmpty(filePattern, nameof(filePattern));
                Guard.NotNullOrEmpty(folderPattern, nameof(folderPattern));

                // Both regexes are compiled with IgnoreCase when the rule set is built, so the
                // compile cost is paid once per wildcard rather than per query.
                FileRegex = new Regex(filePattern, RegexOptions.Compiled | RegexOptions.IgnoreCase);
                FolderRegex = new Regex(folderPattern, RegexOptions.Compiled | RegexOptions.IgnoreCase);
            }

            public Regex FileRegex { get; }

            public Regex FolderRegex { get; }
        }

        #endregion
    }
}

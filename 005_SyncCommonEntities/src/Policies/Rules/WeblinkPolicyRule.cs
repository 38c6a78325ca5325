/*
 * A weblink policy rule combining a level, an on/off switch, a longest lifetime in days, a
 * password requirement and a user restriction. All five values are set only in the constructor and
 * together define equality, the hash and the text form.
 */
namespace Sync.Common.Entities.Policies.Rules
{
    public class WeblinkPolicyRule : PolicyRule
    {
        public WeblinkPolicyRule(WeblinkLevel level, bool isEnabled, int maxExpirationPeriod, bool passwordRequired, WeblinkUserRestriction userRestriction)
        {
            Level = level;
            IsEnabled = isEnabled;
            MaxExpirationPeriod = maxExpirationPeriod;
            PasswordRequired = passwordRequired;
            UserRestriction = userRestriction;
        }

        public WeblinkLevel Level { get; private set; }

        public bool IsEnabled { get; private set; }

        /// <summary>
        /// Gets the longest time in days a weblink may live; 0 for no limit.
        /// </summary>
        public int MaxExpirationPeriod { get; private set; }

        public bool PasswordRequired { get; private set; }

        public WeblinkUserRestriction UserRestriction { get; private set; }

        /// <summary>
        /// Any field added here must also go into GetHashCode so that equal rules keep equal
        /// hashes.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as WeblinkPolicyRule;
            return other != null && Level == other.Level && IsEnabled == other.IsEnabled && MaxExpirationPeriod == other.MaxExpirationPeriod &&
                   PasswordRequired == other.PasswordRequired && UserRestriction == other.UserRestriction;
        }

        /// <summary>
        /// Starts from the level's enum value and folds in each field by multiplying by 397 and
        /// XORing; unchecked lets the product wrap instead of throwing. Example: level 1 and
        /// IsEnabled true give 1 * 397 ^ 1 = 396 after the second step.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (int)Level;
                hashCode = (hashCode * 397) ^ IsEnabled.GetHashCode();
                hashCode = (hashCode * 397) ^ MaxExpirationPeriod;
                hashCode = (hashCode * 397) ^ PasswordRequired.GetHashCode();
                return (hashCode * 397) ^ (int)UserRestriction;
            }
        }

        public override string ToString()
        {
            return string.Format("Level: {0}, IsEnabled: {1}, MaxExpirationPeriod: {2}, PasswordRequired: {3}, UserRestriction: {4}",
                Level, IsEnabled, MaxExpirationPeriod, PasswordRequired, UserRestriction);
        }
    }
}

/*
 * A policy rule holding one flag, set only in the constructor; equality, hashing and the text form
 * all rest on that flag, so two instances with the same flag are interchangeable.
 */
namespace Sync.Common.Entities.Policies.Rules
{
    public class RestoreByDatePolicyRule : PolicyRule
    {
        public RestoreByDatePolicyRule(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }

        public bool IsEnabled { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as RestoreByDatePolicyRule;
            return other != null && IsEnabled == other.IsEnabled;
        }

        public override int GetHashCode()
        {
            return IsEnabled.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("RestoreByDate: IsEnabled: {0}", IsEnabled);
        }
    }
}

using System;
using System.Collections.Generic;
using Sync.Common.Utils;

namespace Sync.Desktop.Core.Common.SyncIssues
{
    /// <summary>
    /// Helper class which provides <see> <cref>SyncIssueCategory</cref> </see> according to <see> <cref>SyncIssueTypes</cref> </see>.
    /// It uses <see> <cref>SyncIssueCategoryAttribute</cref> </see> class.
    /// </summary>
    public static class SyncIssueCategoryHelper
    {
        private static readonly Dictionary<SyncIssueTypes, SyncIssueCategoryAttribute> CategoryAttributes =
            GetCategoryAttributes();

        /// <summary>
        /// Gets the attribute for sync issue type.
        /// </summary>
        /// <param name="type">The sync issue type.</param>
        /// <returns>Instance of <see> <cref>SyncIssueCategoryAttribute</cref> </see> for a specified issue type.</returns>
        /// <exception cref="ArgumentException">When specified issue type is not valid (not defined or not mapped).</exception>
        public static SyncIssueCategoryAttribute GetAttributeForSyncIssueType(SyncIssueTypes type)
        {
            if (!CategoryAttributes.ContainsKey(type))
            {
                throw new ArgumentException("sync issue type");
            }

            return CategoryAttributes[type];
        }

        private static Dictionary<SyncIssueTypes, SyncIssueCategoryAttribute> GetCategoryAttributes()
        {
            Dictionary<SyncIssueTypes, SyncIssueCategoryAttribute> attributes =
                new Dictionary<SyncIssueTypes, SyncIssueCategoryAttribute>();

            foreach (SyncIssueTypes type in Enum.GetValues(typeof(SyncIssueTypes)))
            {
                SyncIssueCategoryAttribute issueCategoryAttribute =
                    EnumHelper.GetAttributeForEnumMember<SyncIssueCategoryAttribute>(type) ??
                    new SyncIssueCategoryAttribute();

                attributes.Add(type, issueCategoryAttribute);
            }

            return attributes;
        }
    }
}

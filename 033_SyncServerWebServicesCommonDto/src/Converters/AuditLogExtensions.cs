/*
 * Converts audit-log enums and the audit-log query between their entity and DTO forms through
 * extension methods. Each enum conversion is a switch that matches members by name, so the two
 * enum types may differ in numeric values. Any value with no case, such as an integer cast to the
 * enum, throws ArgumentOutOfRangeException instead of passing through. Category conversions keep
 * null as null in both directions, while sortable-property conversions take non-nullable values.
 * The query conversion copies its plain fields and sends its enum fields through ToDto.
 */
using System;
using Sync.Common.Entities.AuditLog;
using Sync.Server.WebServices.Common.Dto.AuditLog;

namespace Sync.Server.WebServices.Common.Dto.Converters
{
    public static class AuditLogExtensions
    {
        /// <summary>
        /// A null category means no category filter and comes back as null rather than a default. A
        /// set value is matched case by case, so Share maps to Share even if the two enums number
        /// their members differently.
        /// </summary>
        public static AuditLogCategoryProperties? ToEntity(this AuditLogCategoryPropertiesDto? categoryProperties)
        {
            if (categoryProperties == null)
            {
                return null;
            }
            switch (categoryProperties.Value)
            {
                case AuditLogCategoryPropertiesDto.Add:
                    return AuditLogCategoryProperties.Add;
                case AuditLogCategoryPropertiesDto.Update:
                    return AuditLogCategoryProperties.Update;
                case AuditLogCategoryPropertiesDto.Share:
                    return AuditLogCategoryProperties.Share;
                case AuditLogCategoryPropertiesDto.Delete:
                    return AuditLogCategoryProperties.Delete;
                case AuditLogCategoryPropertiesDto.Restore:
                    return AuditLogCategoryProperties.Restore;
                case AuditLogCategoryPropertiesDto.Lock:
                    return AuditLogCategoryProperties.Lock;
                case AuditLogCategoryPropertiesDto.Comment:
                    return AuditLogCategoryProperties.Comment;
                default:
                    throw new ArgumentOutOfRangeException("categoryProperties");
            }
        }

        /// <summary>
        /// This mirrors ToEntity above. A new category member needs a case in both switches, or
        /// converting it in the missing direction throws.
        /// </summary>
        public static AuditLogCategoryPropertiesDto? ToDto(this AuditLogCategoryProperties? categoryProperties)
        {
            if (categoryProperties == null)
            {
                return null;
            }

            switch (categoryProperties.Value)
            {
                case AuditLogCategoryProperties.Add:
                    return AuditLogCategoryPropertiesDto.Add;
                case AuditLogCategoryProperties.Update:
                    return AuditLogCategoryPropertiesDto.Update;
                case AuditLogCategoryProperties.Share:
                    return AuditLogCategoryPropertiesDto.Share;
                case AuditLogCategoryProperties.Delete:
                    return AuditLogCategoryPropertiesDto.Delete;
                case AuditLogCategoryProperties.Restore:
                    return AuditLogCategoryPropertiesDto.Restore;
                case AuditLogCategoryProperties.Lock:
                    return AuditLogCategoryPropertiesDto.Lock;
                case AuditLogCategoryProperties.Comment:
                    return AuditLogCategoryPropertiesDto.Comment;
                default:
                    throw new ArgumentOutOfRangeException("categoryProperties");
            }
        }

        /// <summary>
        /// There is no null path here because the parameter is non-nullable. The three sort keys
        /// map one to one, and anything else throws.
        /// </summary>
        public static AuditLogSortableProperties ToEntity
            (this AuditLogSortablePropertiesDto sortableProperties)
        {
            switch (sortableProperties)
            {
                case AuditLogSortablePropertiesDto.Date:
                    return AuditLogSortableProperties.Date;
                case AuditLogSortablePropertiesDto.UserDisplayName:
                    return AuditLogSortableProperties.UserDisplayName;
                case AuditLogSortablePropertiesDto.FileOrFolderName:
                    return AuditLogSortableProperties.FileOrFolderName;
                default:
                    throw new ArgumentOutOfRangeException("sortableProperties");
            }
        }

        /// <summary>
        /// This is the reverse of the sortable ToEntity. Its cases must stay in step with that
        /// method for round trips to hold.
        /// </summary>
        public static AuditLogSortablePropertiesDto ToDto
            (this AuditLogSortableProperties sortableProperties)
        {
            switch (sortableProperties)
            {
                case AuditLogSortableProperties.Date:
                    return AuditLogSortablePropertiesDto.Date;
                case AuditLogSortableProperties.UserDisplayName:
                    return AuditLogSortablePropertiesDto.UserDisplayName;
                case AuditLogSortableProperties.FileOrFolderName:
                    return AuditLogSortablePropertiesDto.FileOrFolderName;
                default:
                    throw new ArgumentOutOfRangeException("sortableProperties");
            }
        }

        /// <summary>
        /// The query itself is not null-checked, so a null query throws NullReferenceException on
        /// the first property read. FilterByCategory goes through the nullable category overload,
        /// so an absent filter stays null. SortBy goes through the non-nullable overload, so an
        /// unlisted sort key makes the whole conversion throw.
        /// </summary>
        public static AuditLogQueryDto ToDto(this AuditLogQuery auditLog)
        {
            return new AuditLogQueryDto
            {
                OrganizationID = auditLog.OrganizationID, OrganizationalUnitIDs = auditLog.OrganizationalUnitIDs, UserID = auditLog.UserID, 
                ClientID = auditLog.ClientID, FilterByCategory = auditLog.FilterByCategory.ToDto(), SortBy = auditLog.SortBy.ToDto(),
                SortDirection = auditLog.SortDirection.ToDto(), FilterDateFrom = auditLog.FilterDateFrom, FilterDateTo = auditLog.FilterDateTo,
                SearchString = auditLog.SearchString, PageSize = auditLog.PageSize, PageNumber = auditLog.PageNumber
            };
        }
    }
}

/*
 * Defines the sort keys, category filter values and query object for audit log searches;
 * AuditLogQuery adds organization, unit, user, client, category and date-range filters on top of
 * the paging and sorting it inherits.
 */
using System;
using Sync.Common.Entities.Paging;

namespace Sync.Common.Entities.AuditLog
{
  public enum AuditLogSortableProperties
  {
    Date,
    UserDisplayName,
    FileOrFolderName
  }

  public enum AuditLogCategoryProperties
  {
    Add,
    Update,
    Share,
    Delete,
    Restore,
    Lock,
    Comment
  }

	public class AuditLogQuery : SortablePagingQuery<AuditLogSortableProperties>
	{
    public int OrganizationID { get; set; }
    public int[] OrganizationalUnitIDs { get; set; }
    public string UserID { get; set; }
    public string ClientID { get; set; }
    public AuditLogCategoryProperties? FilterByCategory { get; set; }
    public DateTime? FilterDateFrom { get; set; }
    public DateTime? FilterDateTo { get; set; }
  }
}

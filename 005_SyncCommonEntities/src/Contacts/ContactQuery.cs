/*
 * Defines the sort keys and filters for a contact search: contact types, a name prefix, permission
 * paths and an optional group ID.
 */
using System;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Paging;

namespace Sync.Common.Entities.Contacts
{
  public enum ContactSortBy
  {
    DisplayName,
    Email,
    Department,
    JobTitle,
    Type
  }

  public class ContactQuery : SortablePagingQuery<ContactSortBy>
  {
    public ContactType[] Types { get; set; }
    public string StartWith { get; set; }
    public ServerPath IncludeEffectivePermissionsFor { get; set; }
    public ServerPath IncludeExplicitPermissionsFor { get; set; }
    public Guid? MemberOfGroup { get; set; }
  }
}

/*
 * Adds client filters to the sortable paging query: one organization ID, an array of unit IDs, a
 * user ID and a client ID.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.Paging;
using System;

namespace Sync.Common.Entities
{
    public class ClientQuery : SortablePagingQuery<ClientSortableProperties>
    {
        public int OrganizationID { get; set; }
        public Int32[] OrganizationalUnitIDs { get; set; }
        public string UserID { get; set; }
        public string ClientID { get; set; }
    }
}

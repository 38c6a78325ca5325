using System;
using Sync.Common.Entities.Permissions;

namespace Sync.Desktop.Core.Items.Impl.Services.Repository
{
    /// <summary>A permission read from the repository with the ID of the item it belongs to.</summary>
    public class ItemPermission
    {
        public ItemPermission(Guid itemID, Permission permission)
        {
            ItemID = itemID;
            Permission = permission;
        }

        public Guid ItemID { get; private set; }

        public Permission Permission { get; private set; }
    }
}

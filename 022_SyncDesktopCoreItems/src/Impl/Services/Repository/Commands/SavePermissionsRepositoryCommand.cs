/*
 * Stores an item ID together with its permission set and hands both to the repository's permission
 * save when executed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Contracts;
using Sync.Common.Entities.Permissions;
using Sync.Desktop.Core.Common.Repository;

namespace Sync.Desktop.Core.Items.Impl.Services.Repository.Commands
{
    internal class SavePermissionsRepositoryCommand : ItemRepositoryCommand
    {
        private readonly Guid itemID;
        private readonly Permission[] permissions;

        public SavePermissionsRepositoryCommand(IItemRepository repository, Guid itemID, IEnumerable<Permission> permissions) : base(repository)
        {
            Guard.Requires(itemID != Guid.Empty, "itemID", "itemID != Guid.Empty");
            Guard.NotNull(permissions, "permissions");

            this.itemID = itemID;
            // ToArray takes a snapshot here, so a lazy or later-modified source sequence is
            // enumerated once and cannot change what Execute saves.
            this.permissions = permissions.ToArray();
        }

        public override void Execute(ITransactionAdapter transaction = null)
        {
            Repository.SavePermissions(itemID, permissions, transaction);
        }

        public override string ToString()
        {
            // Permissions are joined with semicolons, so two permissions print as "Save
            // permissions: ItemID: <id>, Permissions: first;second".
            return string.Format("Save permissions: ItemID: {0}, Permissions: {1}", itemID, string.Join(";", permissions.Select(p => p.ToString())));
        }
    }
}

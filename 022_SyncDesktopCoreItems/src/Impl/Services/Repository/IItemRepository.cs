/*
 * Storage contract for items: reads them ordered by level, saves and deletes items, permissions
 * and share invitations, remaps item paths from one local path to another, and reports an overall
 * file size.
 */
namespace Sync.Desktop.Core.Items.Impl.Services.Repository
{
    using System;
    using System.Collections.Generic;
    using Sync.Common.Entities.FileSystem;
    using Sync.Common.Entities.Permissions;
    using Common.Repository;
    using Common.Repository.Impl;
    using Dto;
    using Entities;

    public interface IItemRepository : IDbTransactionFactory
    {
        string DisplayName { get; }

        IEnumerable<ItemDto> GetItemsOrderedByLevel();

        /// <summary>
        /// Every write method takes an optional ITransactionAdapter defaulting to null; since the
        /// repository is itself an IDbTransactionFactory, several writes can be given one shared
        /// transaction.
        /// </summary>
        void SaveItem(ItemDto itemDto, ITransactionAdapter transaction = null);

        void DeleteItems(IEnumerable<Guid> itemIDs, ITransactionAdapter transaction = null);

        IEnumerable<ItemPermission> GetPermissions();

        void SavePermissions(Guid itemID, IEnumerable<Permission> permissions, ITransactionAdapter transaction = null);

        void RemapItems(LocalPath syncPath, LocalPath destPath);

        long GetOveralFileSize();

        void SaveShareInvitation(ShareInvitation shareInvitationDto, ITransactionAdapter transaction = null);

        void DeleteShareInvitation(ServerPath targetPath, ITransactionAdapter transaction = null);

        IEnumerable<ShareInvitation> GetShareInvitations();
    }
}

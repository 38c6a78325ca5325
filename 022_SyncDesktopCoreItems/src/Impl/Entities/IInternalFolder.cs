/*
 * Internal folder contract that holds a mapping and a child collection, together with aggregate
 * flags computed over its children and descendants. Children are added as whole items but removed
 * by item ID. Traversal methods walk descendants in a given direction, and ChildPropertyChanged
 * receives the sending child item along with a typed property value change.
 */
using System;
using System.Collections.Generic;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils;
using Sync.Desktop.Core.Items.Dto;

namespace Sync.Desktop.Core.Items.Impl.Entities
{
    internal interface IInternalFolder : IFolder, IItem<FolderMetadata, IFolderVersion>, IInternalItem<FolderMetadata, IInternalFolderVersion>
    {
        Mapping Mapping { get; set; }

        IEnumerable<IInternalItem> Children { get; }

        bool IsAnyDescendantInProcess { get; set; }
        bool IsAnyDescendantServerFileLockedByAnotherUser { get; }
        bool HasChildrenWithUndeterminedDeletableState { get; }
        bool AllLocalChildrenCanBeDeleted { get; }
        bool AllServerChildrenCanBeDeleted { get; }
        bool AllExistingChildrenHaveLocalVersionProtected { get; }
        bool AllServerDescendantsHaveSyncDisabled { get; }
        bool AnyServerDescendantsHaveSyncDisabled { get; }
        bool AllExistingChildrenFilesHaveSyncDisabled { get; }
        bool AnyExistingUnsyncedChildrenFilesHaveLocalVersionProtected { get; }
        bool AllExistingUnsyncedChildrenFilesHaveLocalVersionProtected { get; }
        bool AnyDescendantIsPendingForServerDeletion { get; }
        VersionProtectedFromDeletion OwnVersionProtected { get; }

        void AddChild(IInternalItem item);
        void RemoveChild(Guid itemID);

        /// <summary>
        /// Both traversal methods take an optional nullable maxDepth that defaults to null.
        /// </summary>
        IEnumerable<IInternalItem> GetDescendants(TraversalDirection direction, int? maxDepth = null);
        IEnumerable<IInternalItem> GetItemWithDescendants(TraversalDirection direction, int? maxDepth = null);

        void ChildPropertyChanged<T>(IInternalItem sender, string propertyName, ValueChange<T> propertyValueChange);
    }
}

/*
 * Represents a file space folder owned by the current user, whose ownership, sharing and
 * permission answers are constants rather than read from data: it reports owner level, ownership
 * by the current user, and no sharing in either direction.
 */
using System;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Permissions;
using Sync.Desktop.Core.Items.Impl.Services;

namespace Sync.Desktop.Core.Items.Impl.Entities
{
    internal class CurrentUserFileSpaceFolder : FileSpace
    {
        public CurrentUserFileSpaceFolder(
            Guid id, 
            PathMapping pathMapping, 
            bool hasUnsupportedServerPath,
            GuidIdentity currentUserID, 
            ItemStateProvider itemStateProvider) 
            : base(id, pathMapping, hasUnsupportedServerPath, currentUserID, null, itemStateProvider)
        {
            // The effective server path and the folder's own server path are the same here, set
            // once at construction from the ServerPath that the base class provides.
            EffectiveServerPath = ServerPath;
        }

        public override bool IsOwnedByCurrentUser
        {
            get { return true; }
        }

        public override bool IsOwnedAndSharedInternallyByCurrentUser
        {
            get { return false; }
        }

        public override bool IsSharedWithCurrentUser
        {
            get { return false; }
        }

        public override Sync.Common.Entities.Permissions.PermissionLevel PermissionLevel
        {
            get { return Sync.Common.Entities.Permissions.PermissionLevel.Owner; }
        }
    }
}

/*
 * Folder placed directly under a FileSpace, whose ownership and permission answers are fixed
 * instead of computed. It is always owned by the current user, never shared internally or shared
 * with the user, and always has Full permission, whatever the base Folder would report.
 */
using System;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Permissions;
using Sync.Desktop.Core.Items.Impl.Services;

namespace Sync.Desktop.Core.Items.Impl.Entities
{
    internal class TopLevelFolder : Folder
    {
		/// <summary>
		/// The same FileSpace instance is passed for both base parameters that follow
		/// currentUserID.
		/// </summary>
		public TopLevelFolder(Guid id, PathMapping pathMapping, bool hasUnsupportedServerPath, GuidIdentity currentUserID, FileSpace parentFolder, ItemStateProvider itemStateProvider)
			: base(id, pathMapping, hasUnsupportedServerPath, currentUserID, parentFolder, parentFolder, itemStateProvider)
        {
		}

		public override bool IsOwnedByCurrentUser { get { return true; } }
		
		public override bool IsOwnedAndSharedInternallyByCurrentUser { get { return false; } }
		
		public override bool IsSharedWithCurrentUser { get { return false; } }

		public override PermissionLevel PermissionLevel { get { return Sync.Common.Entities.Permissions.PermissionLevel.Full; } }
    }
}

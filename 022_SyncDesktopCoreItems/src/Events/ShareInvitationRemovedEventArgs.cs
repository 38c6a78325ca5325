/*
 * Reports that a share invitation was removed, identified only by its target server path, which
 * must not be null.
 */
#region Usings

using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;

#endregion

namespace Sync.Desktop.Core.Items.Events
{
    public class ShareInvitationRemovedEventArgs : ItemManagerEventArgs
    {
        #region Constructors

        public ShareInvitationRemovedEventArgs(ServerPath targetPath)
        {
            Guard.NotNull(targetPath, "targetPath");

            this.TargetPath = targetPath;
        }

        #endregion

        #region Properties

        public ServerPath TargetPath { get; private set; }

        #endregion
    }
}

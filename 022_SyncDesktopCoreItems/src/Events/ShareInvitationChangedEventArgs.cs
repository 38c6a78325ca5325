/*
 * Reports that a share invitation changed, carrying the invitation entity itself; a null
 * invitation is rejected by the guard.
 */
#region Usings

using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Items.Impl.Entities;

#endregion

namespace Sync.Desktop.Core.Items.Events
{
    public class ShareInvitationChangedEventArgs : ItemManagerEventArgs
    {
        #region Constructors

        public ShareInvitationChangedEventArgs(ShareInvitation shareInvitation)
        {
            Guard.NotNull(shareInvitation, "shareInvitation");

            this.ShareInvitation = shareInvitation;
        }

        #endregion

        #region Properties

        public ShareInvitation ShareInvitation { get; private set; }

        #endregion
    }
}

/*
 * Captures the deletion of a share invitation, identified by its server target path, and makes the
 * repository call only when Execute runs with an optional transaction.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Common.Repository;

namespace Sync.Desktop.Core.Items.Impl.Services.Repository.Commands
{
    internal class DeleteShareInvitationCommand : ItemRepositoryCommand
    {
        public DeleteShareInvitationCommand(IItemRepository repository, ServerPath targetPath) 
            : base(repository)
        {
            // A null path is refused here, so Execute and ToString can use TargetPath without
            // checking it.
            Guard.NotNull(targetPath, "targetPath");
            TargetPath = targetPath;
        }

        public ServerPath TargetPath { get; private set; }

        public override void Execute(ITransactionAdapter transaction = null)
        {
            Repository.DeleteShareInvitation(TargetPath, transaction);
        }

        public override string ToString()
        {
            return string.Format("Delete: {0}", TargetPath);
        }
    }
}

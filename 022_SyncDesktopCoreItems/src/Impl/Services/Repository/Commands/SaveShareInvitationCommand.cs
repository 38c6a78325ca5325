/*
 * Carries one ShareInvitation and passes it unchanged to the repository's save when executed,
 * together with the optional transaction.
 */
using Sync.Desktop.Core.Common.Repository;
using Sync.Desktop.Core.Items.Impl.Entities;

namespace Sync.Desktop.Core.Items.Impl.Services.Repository.Commands
{
    internal class SaveShareInvitationCommand : ItemRepositoryCommand
    {
        public SaveShareInvitationCommand(IItemRepository repository, ShareInvitation shareInvitationDto) 
            : base(repository)
        {
            ShareInvitationDto = shareInvitationDto;
        }

        public ShareInvitation ShareInvitationDto { get; private set; }

        public override void Execute(ITransactionAdapter transaction = null)
        {
            Repository.SaveShareInvitation(ShareInvitationDto, transaction);
        }

        public override string ToString()
        {
            // The description relies on ShareInvitation's own ToString.
            return string.Format("Save: {0}", ShareInvitationDto);
        }
    }
}

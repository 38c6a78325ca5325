/*
 * Supplies the folder-specific parts of a local rule: the activity type recorded for the item, the
 * queued state handed to each task, and a folder-creation task built from the folder DTO.
 */
using Sync.Desktop.Core.Items.Activities;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.StateMachine;

using T =  Sync.Desktop.Core.Engine.Impl.Tasks.Local.CreateLocalFolderTask;
using ItemT = Sync.Desktop.Core.Items.IFolder;
using ItemDtoT =  Sync.Desktop.Core.Items.Dto.FolderDto;

namespace Sync.Desktop.Core.Engine.Impl.Rules.Local
{
    /// <summary>
    ///     Defines a rule to create local folder.
    /// </summary>
    public class CreateLocalFolderRule : LocalItemRule<ItemT, ItemDtoT, T>
    {
        protected override ItemActivityType ActivityType
        {
            get { return ItemActivityType.FolderCreateOnClient; }
        }

        protected override ItemState ItemState
        {
            get { return ItemState.CreateOnClientQueued; }
        }

        protected override T GetTask(ISyncEngineContext context, FolderDto folder)
        {
            // The task receives this rule's queued state, plus the context's item manager and file
            // system.
            return new T(folder, ItemState, context.ItemManager, context.FileSystem);
        }
    }
}

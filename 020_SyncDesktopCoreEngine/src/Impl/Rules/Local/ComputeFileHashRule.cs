/*
 * Hashes local files. The HashingFile activity type and OperationHashingFile state tag the work.
 * GetTask builds one ComputeFileHashTask per file from the engine context's item manager, file
 * system and hasher. LocalItemRule.OnTaskCompleted then decides when the item's activity is
 * completed.
 */
namespace Sync.Desktop.Core.Engine.Impl.Rules.Local
{
    using Sync.Desktop.Core.Engine.Impl.Tasks.Local;
    using Sync.Desktop.Core.Items;
    using Sync.Desktop.Core.Items.Activities;
    using Sync.Desktop.Core.Items.Dto;
    using Sync.Desktop.Core.Items.StateMachine;

    public class ComputeFileHashRule : LocalItemRule<IFile, FileDto, ComputeFileHashTask>
    {
        protected override ItemActivityType ActivityType
        {
            get { return ItemActivityType.HashingFile; }
        }

        protected override ItemState ItemState
        {
            get { return ItemState.OperationHashingFile; }
        }

        protected override ComputeFileHashTask GetTask(ISyncEngineContext context, FileDto item)
        {
            // The task is handed this.ItemState, so the state it works under matches the one this
            // rule declares.
            return new ComputeFileHashTask(item, this.ItemState, context.ItemManager, context.FileSystem, context.Hasher);
        }
    }
}

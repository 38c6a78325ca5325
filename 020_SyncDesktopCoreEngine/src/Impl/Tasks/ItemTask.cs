/*
 * Base for tasks that act on one synchronized item. The constructor records the item's ID, DTO,
 * expected state and item manager, and seeds the log properties with the server path, local path
 * and ID. DoWork first checks that the item still matches the expected state. For local-item tasks
 * it also checks that the item has a local path. It throws instead of running when a check fails,
 * and only then calls the subclass's ProcessItem. Subclasses can tighten AreConditionsSatisfied
 * and add log properties.
 */
using System;
using System.Collections.Generic;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common.Tasks.Impl;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Extensions;
using Sync.Desktop.Core.Items.StateMachine;

namespace Sync.Desktop.Core.Engine.Impl.Tasks
{
    /// <summary>
    ///     Defines some item specific heper methods and properties.
    /// </summary>
    /// <typeparam name="TItem">Type of item.</typeparam>
    public abstract class ItemTask<TItem, TItemDto> : Task, IItemTask
        where TItem : class, Items.IItem
        where TItemDto : ItemDto
    {
        /// <summary>
        /// Filled by the constructor and AddLogMessageProperty. GetLogMessageProperties returns it
        /// in place of the base class's properties.
        /// </summary>
        private readonly List<NameValue> logMessageProperties = new List<NameValue>();

        protected ItemTask(Logger logger, TItemDto item, ItemState itemState, IItemManager itemManager)
            : base(logger)
        {
            Guard.NotNull(item, nameof(item));
            Guard.NotNull(itemManager, nameof(itemManager));

            ItemID = item.ID;
            ItemToProcess = item;
            ItemState = itemState;
            ItemManager = itemManager;
            AddLogMessageProperty("ServerPath", item.PathMapping.ServerPath);
            var localPath = item.PathMapping.LocalPath;
            // A missing local path is logged as an empty string instead of null.
            AddLogMessageProperty("LocalPath", localPath != null ? (string)localPath : string.Empty);
            AddLogMessageProperty("ItemID", item.ID);
        }

        protected override LogLevel StartFinishLogLevel
        {
            get { return LogLevel.Info; }
        }

        public Guid ItemID { get; private set; }

        public ItemState ItemState { get; private set; }

        public TItemDto ItemToProcess { get; private set; }

        
        public IItemManager ItemManager { get; private set; }

        protected abstract void ProcessItem();

        protected override void DoWork()
        {
            CheckConditions();
            // The local-path check runs only for tasks that also implement ILocalItemTask.
            if (this is Local.ILocalItemTask)
            {
                CheckLocalCondition();
            }

            ProcessItem();
        }

        protected virtual void CheckLocalCondition()
        {
            if (ItemToProcess.PathMapping.LocalPath == null)
            {
                throw new SyncEngineException(string.Format("Item '{0}' has no local mapping.", ItemToProcess.PathMapping.ServerPath));
            }
        }

        protected virtual bool AreConditionsSatisfied()
        {
            // Matches by the task's item ID and the state it was created with, so a task whose
            // item has since moved to another state is refused.
            return ItemManager.DoesItemMatch<TItem>(ItemID, ItemState);
        }

        /// <summary>
        /// Subclasses can call this again between steps, because the item's state can change while
        /// the task runs.
        /// </summary>
        protected void CheckConditions()
        {
            if (!AreConditionsSatisfied())
            {
                throw new TaskConditionsAreNotSatisfiedException("Task conditions are not satisfied");
            }
        }

        protected void AddLogMessageProperty(string name, object value)
        {
            logMessageProperties.Add(new NameValue(name, value));
        }

        protected override IEnumerable<NameValue> GetLogMessageProperties()
        {
            return logMessageProperties;
        }
    }
}

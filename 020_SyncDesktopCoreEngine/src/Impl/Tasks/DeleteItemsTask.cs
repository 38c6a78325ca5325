/*
 * Base for tasks that delete a batch of items, plus the per-item result types they report. The
 * constructor snapshots the items and gives each task a fresh GUID, which is added to the log
 * properties so the start line, item lines and finish of one batch share an ID. Subclasses choose
 * the item state and which path version is logged, and may set DeleteResults. ServerDeleteResult
 * adds a server revision that may be null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Utils;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common.Tasks.Impl;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Extensions;
using Sync.Desktop.Core.Items.StateMachine;

namespace Sync.Desktop.Core.Engine.Impl.Tasks
{
    public abstract class DeleteItemsTask : Task, ISyncTask
    {
        protected Guid TaskID { get; private set; }

        protected IItemManager ItemManager { get; private set; }

        public ItemDto[] ItemsToDelete { get; private set; }

        public DeleteResult[] DeleteResults { get; protected set; }

        protected override LogLevel StartFinishLogLevel
        {
            get { return LogLevel.Info; }
        }

        protected DeleteItemsTask(Logger logger, IEnumerable<ItemDto> itemsToDelete, IItemManager itemManager)
            : base(logger)
        {
            Guard.NotNull(itemsToDelete, nameof(itemsToDelete));
            Guard.NotNull(itemManager, nameof(itemManager));

            // A new GUID per instance, so two tasks over the same items still log under different
            // IDs.
            TaskID = Guid.NewGuid();
            ItemManager = itemManager;
            // ToArray enumerates the sequence once, so later changes to the caller's collection or
            // a lazy query are not seen and Length stays fixed.
            ItemsToDelete = itemsToDelete.ToArray();
        }

        protected override IEnumerable<NameValue> GetLogMessageProperties()
        {
            return base.GetLogMessageProperties().Append(new NameValue("ID", TaskID.ToString().ToUpper()));
        }

        /// <summary>
        /// Builds one multi-line message with the item's ID, entry type and the path chosen by
        /// ItemVersionType for each item, then the total; three items give three item lines and
        /// "Total: 3."
        /// </summary>
        protected override void LogTaskStarted()
        {
            var builder = new StringBuilder()
                .Append(GetLogMessageDetails()).AppendLine()
                .Append("  Items:");
            foreach (var item in ItemsToDelete)
            {
                builder.AppendLine().AppendFormat("  ID: '{0}'. Type: '{1}'. Path: '{2}'.", item.ID, item.GetFileSystemEntryType(), item.PathMapping.GetPathByVersionType(ItemVersionType));
            }
            builder.AppendLine().AppendFormat("  Total: {0}.", ItemsToDelete.Length);
            Logger.Info("Task started. {0}", builder.ToString());
        }

        public abstract ItemState ItemState { get; }

        protected abstract ItemVersionType ItemVersionType { get; }
    }

    public class DeleteResult
    {
        public DeleteResult(ItemDto item, bool successfull)
        {
            Guard.NotNull(item, "item");

            Item = item;
            Successfull = successfull;
        }

        public ItemDto Item { get; private set; }

        public bool Successfull { get; private set; }
    }

    public class ServerDeleteResult: DeleteResult
    {
        public ServerDeleteResult(ItemDto item, bool successfull, long? revision)
            : base(item, successfull)
        {
            Revision = revision;
        }

        public long? Revision { get; private set; }
    }
}

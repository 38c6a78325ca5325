/*
 * Keeps four Guid-keyed collections of items, for recalculation, processing, removal and failed
 * activities. Callers reach each collection through its property and change it directly.
 * RemoveItem drops one ID from all four at once, and ToString reports only their sizes. Nothing
 * here keeps the collections exclusive, so one item may sit in several of them at the same time.
 */
namespace Sync.Desktop.Core.Items.Impl.Services
{
    using System;
    using System.Text;

    using Sync.Common.Utils.Collections;
    using Sync.Desktop.Core.Items.Impl.Entities;

    internal sealed class ItemStateProvider
    {
        #region Fields

        /// <summary>
        /// Backs ItemsForRecalculation; the field name is singular but it holds any number of
        /// items.
        /// </summary>
        private readonly ShrinkableDictionary<Guid, IInternalItem> itemForRecalculation;
        private readonly ShrinkableDictionary<Guid, IInternalItem> itemsToProcess;
        private readonly ShrinkableDictionary<Guid, IInternalItem> itemsToRemove;
        private readonly ShrinkableDictionary<Guid, IInternalItem> itemsWithFailedActivities;

        #endregion

        #region Constructors and Destructors

        public ItemStateProvider()
        {
            this.itemForRecalculation = new ShrinkableDictionary<Guid, IInternalItem>();
            this.itemsToProcess = new ShrinkableDictionary<Guid, IInternalItem>();
            this.itemsToRemove = new ShrinkableDictionary<Guid, IInternalItem>();
            this.itemsWithFailedActivities = new ShrinkableDictionary<Guid, IInternalItem>();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Each property hands out the one live instance created in the constructor, so a change
        /// made through one caller is seen by every other holder.
        /// </summary>
        public ShrinkableDictionary<Guid, IInternalItem> ItemsForRecalculation
        {
            get
            {
                return this.itemForRecalculation;
            }
        }

        public ShrinkableDictionary<Guid, IInternalItem> ItemsToProcess
        {
            get
            {
                return this.itemsToProcess;
            }
        }

        public ShrinkableDictionary<Guid, IInternalItem> ItemsToRemove
        {
            get
            {
                return this.itemsToRemove;
            }
        }

        public ShrinkableDictionary<Guid, IInternalItem> ItemsWithFailedActivities
        {
            get
            {
                return this.itemsWithFailedActivities;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Removes the ID from each of the four collections in turn, so one call clears an item
        /// from every state this provider tracks.
        /// </summary>
        public void RemoveItem(Guid itemID)
        {
            this.itemForRecalculation.Remove(itemID);
            this.itemsToProcess.Remove(itemID);
            this.itemsToRemove.Remove(itemID);
            this.itemsWithFailedActivities.Remove(itemID);
        }

        /// <summary>
        /// Produces a leading newline, then one line per count, each indented by two tabs. For
        /// example, with 3, 0, 1 and 2 items the text is "\n\t\tItemForRecalculation:
        /// 3\n\t\tItemsToProcess: 0\n\t\tItemsWithFailedActivities: 1\n\t\tItemsToRemove: 2\n".
        /// Failed activities are listed before removals, which differs from the field order.
        /// </summary>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine();
            stringBuilder.AppendFormat("\t\tItemForRecalculation: {0}", this.itemForRecalculation.Count);
            stringBuilder.AppendLine();
            stringBuilder.AppendFormat("\t\tItemsToProcess: {0}", this.itemsToProcess.Count);
            stringBuilder.AppendLine();
            stringBuilder.AppendFormat("\t\tItemsWithFailedActivities: {0}", this.itemsWithFailedActivities.Count);
            stringBuilder.AppendLine();
            stringBuilder.AppendFormat("\t\tItemsToRemove: {0}", this.itemsToRemove.Count);
            stringBuilder.AppendLine();

            return stringBuilder.ToString();
        }

        #endregion
    }
}

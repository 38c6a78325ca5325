/*
 * Spreads the IsSyncExplicitlyDisabled flag down the server path tree inside one transaction. It
 * reads every Items row into memory, then sets the flag on each descendant of a disabled item that
 * does not have it yet. Each such row gets its own UPDATE.
 */
namespace Sync.Desktop.Core.Items.Impl.Services.Repository.Schema
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Sync.Common.Entities.FileSystem;
    using Sync.Common.Utils.Extensions;
    using Sync.Desktop.Core.Common.Repository.Impl;

    public class SchemaUpdate22 : SchemaUpdate
    {
        protected override void DoExecute()
        {
            this.UpdateIsSyncExplicitlyDisabledForAllDescendants();
        }

        /// <summary>
        /// Scans the whole list for each call, so the work grows with the number of disabled items
        /// times the total number of rows.
        /// </summary>
        private static IEnumerable<ItemRow> GetDescendants(ICollection<ItemRow> source, ItemRow item)
        {
            return source.Where(x => x.ServerPath.IsDescendant(item.ServerPath));
        }

        private void UpdateIsSyncExplicitlyDisabledForAllDescendants()
        {
            using (var transaction = this.Context.BeginTransaction())
            {
                // Materialises the rows so the reader has finished before any UPDATE runs, and so
                // GetDescendants can scan the same list again for each disabled item.
                var allItems = this.ReadItemRows().ToList();

                // The flags come from the rows as first read, not as updated, so the outcome does
                // not depend on order. Example: with /a and /a/b disabled and /a/b/c enabled,
                // /a/b/c is produced once for /a and once for /a/b. It is updated twice to the
                // same value 1.
                var disabled = from item in allItems
                               where item.IsSyncExplicitlyDisabled
                               from child in GetDescendants(allItems, item)
                               where !child.IsSyncExplicitlyDisabled
                               select child;

                foreach (var itemRow in disabled)
                {
                    using (IDbCommand command = this.Context.GetCommand())
                    {
                        command.CommandText = "UPDATE Items set IsSyncExplicitlyDisabled = 1 where ID = @ID";
                        command.AddParameter("ID", itemRow.ID);
                        command.ExecuteNonQuery();
                    }
                }

                transaction.Commit();
            }
        }

        private IEnumerable<ItemRow> ReadItemRows()
        {
            using (var command = this.Context.GetCommand("SELECT * FROM Items ORDER BY ServerPathLevel ASC"))
            {
                using (var reader = new DataReaderWrapper(command.ExecuteReader()))
                {
                    while (reader.Read())
                    {
                        yield return ItemRow.ReadItem(reader);
                    }
                }
            }
        }

        /// <summary>
        /// Holds only the three columns this update needs from each Items row.
        /// </summary>
        private class ItemRow
        {
            public Guid ID { get; private set; }

            public ServerPath ServerPath { get; private set; }

            public bool IsSyncExplicitlyDisabled { get; private set; }

            public static ItemRow ReadItem(DataReaderWrapper reader)
            {
                return new ItemRow
                           {
                               ID = reader.GetValue<Guid>("ID"),
                               ServerPath = new ServerPath(reader.GetValue<string>("ServerPath")),
                               IsSyncExplicitlyDisabled = reader.GetValue<bool>("IsSyncExplicitlyDisabled"),
                           };
            }
        }
    }
}

/*
 * Stores contacts and the organization revision in a local database through the DbRepository base
 * class. The base class is given the name "Organization" and a patch list in which patch 1 creates
 * the schema via SchemaUpdate1. Each write method opens one transaction, writes its rows together
 * with the single-row revision in Organizations, and commits. On any exception it logs, rolls back
 * and rethrows, so contacts and revision change together or not at all. Reads open their own
 * context, and Clear runs without an explicit transaction.
 */
using System.Collections.Generic;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.Organizations;
using Sync.Desktop.Core.Common.Repository;
using Sync.Desktop.Core.Common.Repository.Impl;
using Sync.Desktop.Core.Configuration;

namespace Sync.Desktop.Core.Contacts.Repository.Impl
{
    public class OrganizationRepository : DbRepository, IOrganizationRepository
    {
        private readonly IConfigurationManager configurationManager;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public OrganizationRepository(IConfigurationManager configurationManager, IDbConnectionFactory dbConnectionFactory) : base(dbConnectionFactory, "Organization")
        {
            Guard.NotNull(configurationManager, "configurationManager");

            this.configurationManager = configurationManager;

            // Schema version 1 comes from SchemaUpdate1, run through ExecuteSchemaUpdate with the
            // context that the base class passes in.
            RegisterPatches(
                new Patch(1, ExecuteSchemaUpdate<SchemaUpdate1>));
        }

        /// <summary>
        /// This is an iterator method, so no query runs until enumeration starts. The context,
        /// command and reader stay open until enumeration ends or the enumerator is disposed.
        /// </summary>
        public IEnumerable<ContactListItemInfo> GetContactList()
        {
           using (var context = GetContext())
           using (var cmd = context.GetCommand("SELECT * FROM Contacts"))
           using (var reader = new DataReaderWrapper(cmd.ExecuteReader()))
           {
               while (reader.Read())
               {
                   // Type comes back as an integer and is cast to byte before it becomes a
                   // ContactType.
                   var queryResult = new ContactListItemInfo(
                       reader.GetValue<System.Guid>("ID"),
                       (Sync.Common.Entities.Contacts.ContactType)(byte)reader.GetValue<int>("Type"),
                       reader.GetValue<string>("Email"),
                       reader.GetValue<string>("DisplayName"),
                       reader.GetValue<string>("Department"),
                       reader.GetValue<string>("JobTitle"));

                   yield return queryResult;
               }
            }
        }

        public long GetOrganizationRevision()
        {
            using (var context = GetContext())
            {
                using (var cmd = context.GetCommand("SELECT * FROM Organizations"))
                using (var reader = new DataReaderWrapper(cmd.ExecuteReader()))
                {
                    // Only the first row is read, and an empty Organizations table yields 0, which
                    // the manager treats as having no stored data.
                    return reader.Read() ? reader.GetValue<long>("OrganizationRevision") : 0;
                }
            }
        }

        /// <summary>
        /// In this batch variant, all contacts and the revision share one transaction, so a failure
        /// on any contact rolls back the whole list.
        /// </summary>
        public void Save(List<ContactListItemInfo> contactList, long revision)
        {
            using (var transaction = CreateTransaction())
            {
                try
                {
                    using (var context = GetContext(transaction))
                    {
                        foreach (var contactListItem in contactList)
                        {
                            SaveContact(context, contactListItem);
                        }

                        UpdateOrganization(context, revision);

                        // Commit comes last, so the revision is never persisted without the
                        // contacts it describes.
                        transaction.Commit();
                    }
                }
                catch (System.Exception e)
                {
                    Logger.Error(e, "Failed to save contact");
                    // Rollback happens before the rethrow, so callers see the original exception
                    // and nothing has been written.
                    transaction.Rollback();
                    throw;
                }
            }
        }

        public void Save(ContactListItemInfo contactListItem, long revision)
        {
            using (var transaction = CreateTransaction())
            {
                try
                {
                    using (var context = GetContext(transaction))
                    {
                        SaveContact(context,contactListItem);
                        UpdateOrganization(context, revision);

                        transaction.Commit();
                    }
                }
                catch (System.Exception e)
                {
                    Logger.Error(e, "Failed to save contact");
                    transaction.Rollback();
                    throw;
                }
            }
        }

        public void Delete(System.Guid id, long revision)
        {
            using (var transaction = CreateTransaction())
            {
                try
                {
                    using (var context = GetContext(transaction))
                    {
                        using (var command = context.GetCommand("DELETE FROM Contacts WHERE ID=@ID"))
                        {
                            // Deleting an id that has no row removes nothing, but the revision is
                            // still written.
                            command.AddParameter("@ID", id).ExecuteNonQuery();
                        }
                        UpdateOrganization(context, revision);
                        transaction.Commit();
                    }
                }
                catch (System.Exception exc)
                {
                    Logger.Error(exc, "Failed to save contact");
                    transaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Writes only the revision, in its own transaction, and leaves the contacts untouched.
        /// </summary>
        public void SetOrganizationRevision(long revision)
        {
            using (var transaction = CreateTransaction())
            {
                try
                {
                    using (var context = GetContext(transaction))
                    {
                        UpdateOrganization(context, revision);
                        transaction.Commit();
                    }
                }
                catch (System.Exception exc)
                {
                    Logger.Error(exc, "Failed to update revision");
                    transaction.Rollback();
                    throw;
                }
            }
        }

        public void Clear()
        {
            // Both tables are emptied by one command, so GetOrganizationRevision returns 0
            // afterwards.
            using (var context =  GetContext())
            using (var cmd = context.GetCommand("DELETE FROM Contacts; DELETE FROM Organizations"))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Supplies the base class with the data folder path taken from configuration.
        /// </summary>
        protected override string GetDataFolder()
        {
            return configurationManager.AppDataUserDataFolderPath;
        }

        /// <summary>
        /// The new() constraint lets each patch create a fresh migration instance, and Initialize
        /// must run before Execute or Execute throws.
        /// </summary>
        private static void ExecuteSchemaUpdate<T>(DbContext context) where T : ContactListSchemaUpdate, new()
        {
            var schemaUpdate = new T();
            schemaUpdate.Initialize(context);
            schemaUpdate.Execute();
        }

        private static void UpdateOrganization(DbContext context, long revision)
        {
            // Deleting and then inserting keeps Organizations at one row holding the latest
            // revision; for example, writing 7 after 5 leaves only 7.
            using (var command = context.GetCommand("DELETE FROM Organizations; INSERT INTO Organizations VALUES(@Revision)"))
            {
                command.AddParameter("@Revision", revision).ExecuteNonQuery();
            }
        }

        private static void SaveContact(DbContext context, ContactListItemInfo contactListItem)
        {
            // Inserts or replaces by the ID primary key, so saving an existing contact overwrites
            // its row instead of failing.
            using (var command = context.GetInsertOrReplaceCommand("Contacts", true))
            {
                command
                    .AddColumn("ID", contactListItem.Identity)
                    .AddColumn("Type", contactListItem.Type)
                    .AddColumn("Email", contactListItem.Email)
                    .AddColumn("DisplayName", contactListItem.DisplayName)
                    .AddColumn("Department", contactListItem.Department)
                    .AddColumn("JobTitle", contactListItem.JobTitle)
                    .Execute();
            }
        }
    }
}

/*
 * Persists policy records in a local database table named Policies, one row per policy type, with
 * the policy stored as JSON and its revision. Reads turn the Type text back into the enum and
 * deserialize the JSON through a DTO. Writes delete every row and insert the new set inside one
 * transaction. Four numbered patches are registered at construction. They create the table, remove
 * EffectiveSharing rows, and twice rewrite every stored policy with extra default rules appended.
 */
namespace Sync.Desktop.Core.Policies.Impl
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    using Newtonsoft.Json;

    using Sync.Common.Contracts;
    using Sync.Common.Dtos.Policies;
    using Sync.Common.Entities.FileSystem;
    using Sync.Common.Entities.Policies;
    using Sync.Common.Entities.Policies.Rules;
    using Sync.Common.Utils.Extensions;
    using Sync.Desktop.Core.Common.Repository;
    using Sync.Desktop.Core.Common.Repository.Impl;
    using Sync.Desktop.Core.Configuration;

    public class PolicyRepository : DbRepository, IPolicyRepository
    {
        /// <summary>
        /// Exposed to subclasses; in this class it only supplies the data folder.
        /// </summary>
        protected readonly IConfigurationManager ConfigurationManager;

        public PolicyRepository(IDbConnectionFactory dbConnectionFactory, IConfigurationManager configurationManager) 
            : base(dbConnectionFactory, "Policies")
        {
            Guard.NotNull(configurationManager, "configurationManager");

            this.ConfigurationManager = configurationManager;

            // Patches 3 and 4 read rows in the shape left by the earlier patches and rewrite them
            // through ReplacePolicies.
            this.RegisterPatches(
                new Patch(1, CreateV1),
                new Patch(2, MigrateToV2),
                new Patch(3, MigrateToV3),
                new Patch(4, MigrateToV4));
        }

        public IEnumerable<PolicyRecord> GetPolicies()
        {
            using (var context = this.GetContext())
            {
                // ToArray reads every row before the context is disposed. Returning the lazy
                // iterator instead would read after the context is gone.
                return GetPolicies(context).ToArray();
            }
        }

        public void ReplacePolicies(IEnumerable<PolicyRecord> newPolicies)
        {
            Guard.NotNull(newPolicies, "newPolicies");

            using (var context = this.GetContext())
            {
                ReplacePolicies(newPolicies, context);
            }
        }

        protected override string GetDataFolder()
        {
            // The database location is taken from the configuration's app-data user data folder
            // path.
            return this.ConfigurationManager.AppDataUserDataFolderPath;
        }

        private static IEnumerable<PolicyRecord> GetPolicies(DbContext context)
        {
            // This is a deferred iterator, so the command and reader stay open until enumeration
            // ends. Enum.Parse throws if a Type value names no PolicyType member.
            using (var command = context.GetCommand("SELECT * FROM Policies"))
            using (var reader = new DataReaderWrapper(command.ExecuteReader()))
            {
                while (reader.Read())
                {
                    yield return new PolicyRecord(
                                     (PolicyType)Enum.Parse(typeof(PolicyType), reader.GetValue<string>("Type")),
                                     JsonConvert.DeserializeObject<PolicyDto>(reader.GetValue<string>("Policy")).ToEntity(),
                                     reader.GetValue<long>("Revision"));
                }
            }
        }

        private static void ReplacePolicies(IEnumerable<PolicyRecord> newPolicies, DbContext context)
        {
            // The delete and all inserts run in one transaction. Commit is reached only if every
            // insert succeeds.
            using (var transaction = context.BeginTransaction())
            {
                using (var deleteCommand = context.GetCommand("DELETE FROM Policies"))
                {
                    deleteCommand.ExecuteNonQuery();
                }

                foreach (var policyRecord in newPolicies)
                {
                    var policy = JsonConvert.SerializeObject(policyRecord.Policy.ToDto());
                    // Type is the table's case-insensitive primary key, so at most one row per
                    // policy type can exist.
                    using (var insertCommand = context.GetInsertOrReplaceCommand("Policies", false))
                    {
                        insertCommand
                            .AddColumn("Type", policyRecord.PolicyType.ToString())
                            .AddColumn("Revision", policyRecord.Revision)
                            .AddColumn("Policy", policy)
                            .Execute();
                    }
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// Patch 1 creates the table. The NOCASE collation makes Type comparisons and key
        /// uniqueness ignore letter case.
        /// </summary>
        private static void CreateV1(DbContext context)
        {
            using (var command = context.GetCommand(null))
            {
                // NTEXT (nearly unlimited text)
                command.CommandText = @"
                    CREATE TABLE Policies(
                    Type NVARCHAR(128) NOT NULL PRIMARY KEY COLLATE NOCASE, 
                    Policy NTEXT NOT NULL, 
                    Revision BIGINT NOT NULL)";
                command.ExecuteNonQuery();
            }
        }

        private static void MigrateToV2(DbContext context)
        {
            using (var command = context.GetCommand(null))
            {
                // Patch 2 drops rows for EffectiveSharing. The enum name is formatted into the SQL
                // literal, which matches how ReplacePolicies stores Type via ToString.
                command.CommandText = string.Format("DELETE FROM Policies WHERE Type = '{0}'", PolicyType.EffectiveSharing);
                command.ExecuteNonQuery();
            }
        }

        private static void MigrateToV3(DbContext context)
        {
            const TopLevelFoldersName AccessRequestComments = TopLevelFoldersName.AccessRequestComments;
            const TopLevelFoldersName AccessRequestNotVerified = TopLevelFoldersName.AccessRequestNotVerified;
            const TopLevelFoldersName AccessRequestV2 = TopLevelFoldersName.AccessRequestV2;
            const TopLevelFoldersName AccessRequestArchive = TopLevelFoldersName.AccessRequestArchive;

            // GetPolicies is lazy, but the loop enumerates it fully, closing the reader before
            // ReplacePolicies deletes the rows.
            var oldPolicies = GetPolicies(context);
            var newPolicies = new List<PolicyRecord>();
            foreach (var oldPolicy in oldPolicies)
            {
                var rules = oldPolicy.Policy.Rules.ToList();
                // Existing rules stay first. One folder rule is appended for each of the four
                // access-request top-level folders, each built with false.
                rules.Add(new FolderPolicyRule(AccessRequestComments.GetStringValue(), false));
                rules.Add(new FolderPolicyRule(AccessRequestNotVerified.GetStringValue(), false));
                rules.Add(new FolderPolicyRule(AccessRequestV2.GetStringValue(), false));
                rules.Add(new FolderPolicyRule(AccessRequestArchive.GetStringValue(), false));

                // Type and revision are carried over unchanged, so only the rule list differs.
                newPolicies.Add(
                    new PolicyRecord(
                        oldPolicy.PolicyType,
                        new Policy(rules),
                        oldPolicy.Revision));
            }

            ReplacePolicies(newPolicies, context);
        }

        private static void MigrateToV4(DbContext context)
        {
            var oldPolicies = GetPolicies(context);
            var newPolicies = new List<PolicyRecord>();
            foreach (var oldPolicy in oldPolicies)
            {
                var rules = oldPolicy.Policy.Rules.ToList();
                // Appends one weblink rule for each of the levels None, Viewer, Collaborator and
                // Editor. Only None gets false as its second argument; the other three get true,
                // and all four share the remaining arguments.
                rules.Add(new WeblinkPolicyRule(WeblinkLevel.None, false, 0, false, WeblinkUserRestriction.None));
                rules.Add(new WeblinkPolicyRule(WeblinkLevel.Viewer, true, 0, false, WeblinkUserRestriction.None));
                rules.Add(new WeblinkPolicyRule(WeblinkLevel.Collaborator, true, 0, false, WeblinkUserRestriction.None));
                rules.Add(new WeblinkPolicyRule(WeblinkLevel.Editor, true, 0, false, WeblinkUserRestriction.None));

                newPolicies.Add(
                    new PolicyRecord(
                        oldPolicy.PolicyType,
                        new Policy(rules),
                        oldPolicy.Revision));
            }

            // Rewrites every row in one transaction, the same way patch 3 does.
            ReplacePolicies(newPolicies, context);
        }
    }
}

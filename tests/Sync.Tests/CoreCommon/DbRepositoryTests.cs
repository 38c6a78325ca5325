/*
 * Exercises DbRepository schema patching and integrity checks, DbManagementService, and
 * RepositoryTransactionQueue against databases in a temporary folder that Dispose deletes.
 * NotesRepository registers two patches out of order and counts how many of them run on each
 * instance. Its Version, IntegrityOk and CountTitles helpers each open a short-lived context, so
 * the tests can query the database between Start and Stop.
 */
using System;
using System.IO;
using Sync.Desktop.Core.Common.Repository.Impl;
using Xunit;

namespace Sync.Tests.CoreCommon
{
    public class DbRepositoryTests : IDisposable
    {
        /// <summary>
        /// A new GUID is used per test because xUnit creates a new class instance for each test, so
        /// no test sees another test's database files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "corecommon-db-" + Guid.NewGuid().ToString("N"));

        private class NotesRepository : DbRepository
        {
            private readonly string folder;

            /// <summary>
            /// Counts the patch bodies run by this instance alone, so a reopened repository starts
            /// again at 0.
            /// </summary>
            public int PatchesRun;

            public NotesRepository(string folder) : base(new DbConnectionFactory(), "Notes")
            {
                this.folder = folder;
                // Version 2 is registered before version 1, and the test expects them to run in
                // version order, because patch 2's ALTER TABLE needs the table that patch 1
                // creates.
                RegisterPatches(
                    new Patch(2, c => { PatchesRun++; Execute(c, "ALTER TABLE Notes ADD COLUMN Title TEXT"); }),
                    new Patch(1, c => { PatchesRun++; Execute(c, "CREATE TABLE Notes (ID INTEGER PRIMARY KEY)"); }));
            }

            /// <summary>
            /// Points the repository's database file into the test's own folder.
            /// </summary>
            protected override string GetDataFolder() => folder;

            public int Version()
            {
                using (var context = GetContext())
                {
                    return GetUserSchemaVersion(context);
                }
            }

            public bool IntegrityOk()
            {
                using (var context = GetContext())
                {
                    return CheckIntegrity(context);
                }
            }

            public long CountTitles()
            {
                using (var context = GetContext())
                using (var command = context.GetCommand("SELECT COUNT(Title) FROM Notes"))
                {
                    // COUNT(Title) succeeds only if patch 2 added the column, and on the empty
                    // table it gives 0; the scalar is unboxed as long.
                    return (long)command.ExecuteScalar();
                }
            }

            private static void Execute(DbContext context, string sql)
            {
                using (var command = context.GetCommand(sql))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        [Fact]
        public void PatchesRunInOrderOnAFreshFileAndNotAgainOnReopen()
        {
            // A fresh file starts with no stored version, so Start runs both patches and leaves
            // version 2.
            var first = new NotesRepository(folder);
            first.Start();
            Assert.Equal(2, first.PatchesRun);
            Assert.Equal(2, first.Version());
            Assert.Equal(0, first.CountTitles());
            Assert.True(first.IntegrityOk());
            first.Stop();

            // A new instance on the same folder finds version 2 already stored, so it runs no
            // patch and PatchesRun stays 0.
            var reopened = new NotesRepository(folder);
            reopened.Start();
            Assert.Equal(0, reopened.PatchesRun);
            Assert.Equal(2, reopened.Version());
            reopened.Stop();
        }

        [Fact]
        public void IntegrityCheckOfAHealthyDatabaseReportsNoFailure()
        {
            var management = new DbManagementService(folder);
            management.CreateDatabase("Plain");

            // The check reports whether it found a failure, so a freshly created, healthy database
            // gives false.
            Assert.False(management.QuickIntegrityCheck("Plain"));
        }

        [Fact]
        public void ATransactionQueueWhoseTransactionCouldNotBeBegunBeginsOneOnceTheDatabaseIsOpen()
        {
            var repository = new NotesRepository(folder);
            var queue = new RepositoryTransactionQueue(repository, "Notes");
            // The repository has not been started, so beginning a transaction throws; any
            // exception type is accepted.
            Assert.ThrowsAny<Exception>(() => queue.BeginTransactionProcessing());

            // After Start, the same queue, which failed before, must be able to begin a
            // transaction; the batch is executed and completed inside the using block, which
            // disposes it afterwards.
            repository.Start();
            using (var batch = queue.BeginTransactionProcessing())
            {
                batch.Execute();
                batch.CompleteTransaction();
            }
            repository.Stop();
        }

        public void Dispose()
        {
            // Existence is checked first so that Delete does not throw when a test created
            // nothing.
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }
    }
}

/*
 * Builds a small database named Items in a temp folder and runs DbCorruptedDiagnosticHandler on
 * it. A healthy file must pass and be kept. After part of the file is overwritten, the issue must
 * be found either way, but the file is removed only when the Run argument is true.
 */
using System;
using System.IO;
using Sync.Desktop.Core.Application.SelfDiagnostic;
using Sync.Desktop.Core.Common.Repository.Impl;
using Xunit;

namespace Sync.Tests.Application
{
    public class SelfDiagnosticTests : IDisposable
    {
        private readonly string dataFolder = Path.Combine(Path.GetTempPath(), "app-selfdiagnostic-" + Guid.NewGuid().ToString("N"));
        private readonly string dbFile;

        public SelfDiagnosticTests()
        {
            Directory.CreateDirectory(dataFolder);
            // The tests expect GetConnection("Items") on this folder to create the file at this
            // path, since they check its existence afterwards.
            dbFile = Path.Combine(dataFolder, "Items.db");
            CreateDatabase();
        }

        [Fact]
        public void AHealthyDatabaseIsKept()
        {
            // Run(true) turns automatic recovery on. A healthy file must stay untouched even then.
            var result = new DbCorruptedDiagnosticHandler(dataFolder, "Items").Run(true);

            Assert.False(result.IsIssueDetected);
            Assert.True(File.Exists(dbFile));
        }

        [Fact]
        public void ACorruptedDatabaseIsDroppedOnlyWhenAutoRecoveryIsOn()
        {
            DamageSecondPage();

            // Run(false) reports the damage without resolving it, and the file must still be
            // there.
            var withoutRecovery = new DbCorruptedDiagnosticHandler(dataFolder, "Items").Run(false);
            Assert.True(withoutRecovery.IsIssueDetected);
            Assert.False(withoutRecovery.IsIssueResolved);
            Assert.True(File.Exists(dbFile));

            // A second handler over the same damaged file, with recovery on, resolves the issue by
            // removing the file.
            var withRecovery = new DbCorruptedDiagnosticHandler(dataFolder, "Items").Run(true);
            Assert.True(withRecovery.IsIssueDetected);
            Assert.True(withRecovery.IsIssueResolved);
            Assert.False(File.Exists(dbFile));
        }

        public void Dispose()
        {
            Directory.Delete(dataFolder, true);
        }

        private void CreateDatabase()
        {
            var connectionFactory = new DbConnectionFactory();
            connectionFactory.Initialize(dataFolder);
            using (var connection = connectionFactory.GetConnection("Items"))
            using (var command = connection.CreateCommand())
            {
                // The recursive CTE counts from 1 to 500, and each row gets a 200-character
                // zero-padded name. The file ends up far larger than 8192 bytes, so the damaging
                // write lands inside existing data.
                command.CommandText = "CREATE TABLE Item (ID INTEGER PRIMARY KEY, Name TEXT); " +
                    "WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 500) " +
                    "INSERT INTO Item (Name) SELECT printf('%0200d', i) FROM n;";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Overwrites the 4096 bytes starting at offset 4096 with one repeated byte value. The file
        /// keeps its length, and its first 4096 bytes are left as they were.
        /// </summary>
        private void DamageSecondPage()
        {
            using (var stream = new FileStream(dbFile, FileMode.Open, FileAccess.ReadWrite))
            {
                stream.Position = 4096;
                var garbage = new byte[4096];
                for (var i = 0; i < garbage.Length; i++)
                {
                    garbage[i] = 0xA5;
                }
                stream.Write(garbage, 0, garbage.Length);
            }
        }
    }
}

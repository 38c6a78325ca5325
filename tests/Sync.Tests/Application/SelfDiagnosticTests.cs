using System;
using System.IO;
using Sync.Desktop.Core.Application.SelfDiagnostic;
using Xunit;

namespace Sync.Tests.Application
{
    public class SelfDiagnosticTests : IDisposable
    {
        private readonly string dataFolder = Path.Combine(Path.GetTempPath(), "app-selfdiagnostic-" + Guid.NewGuid().ToString("N"));

        public SelfDiagnosticTests()
        {
            Directory.CreateDirectory(dataFolder);
        }

        [Fact]
        public void ACorruptedDatabaseIsDroppedWhenAutoRecoveryIsOn()
        {
            var dbFile = Path.Combine(dataFolder, "Items.db");
            File.WriteAllText(dbFile, "this is not a database, only text that fills the first page of the file");

            var result = new DbCorruptedDiagnosticHandler(dataFolder, "Items").Run(true);

            Assert.True(result.IsIssueDetected);
            Assert.True(result.IsIssueResolved);
            Assert.False(File.Exists(dbFile));
        }

        [Fact]
        public void ACorruptedDatabaseStaysWhenAutoRecoveryIsOff()
        {
            var dbFile = Path.Combine(dataFolder, "Items.db");
            File.WriteAllText(dbFile, "this is not a database, only text that fills the first page of the file");

            var result = new DbCorruptedDiagnosticHandler(dataFolder, "Items").Run(false);

            Assert.True(result.IsIssueDetected);
            Assert.False(result.IsIssueResolved);
            Assert.True(File.Exists(dbFile));
        }

        public void Dispose()
        {
            Directory.Delete(dataFolder, true);
        }
    }
}

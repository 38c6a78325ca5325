/*
 * Builds diagnostic report zips with DiagnosticReportBuilder and reads them back with Ionic.Zip.
 * FileProvider writes one named text file into the folder the builder passes it. StateProvider
 * writes a line of state to a TextWriter. The tests expect the app state to be packed as a nested
 * zip entry named AppState.txt.zip, and each file provider's files to sit at the top level of the
 * report. Each test deletes the report file in a finally block.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Ionic.Zip;
using Sync.Desktop.Core.Diagnostics;
using Sync.Desktop.Core.Diagnostics.Impl;
using Xunit;

namespace Sync.Tests.CoreCommon
{
    public class DiagnosticReportBuilderTests
    {
        private class FileProvider : IDiagnosticProvider
        {
            private readonly string name;
            private readonly string content;

            public FileProvider(string name, string content)
            {
                this.name = name;
                this.content = content;
            }

            public void CreateDiagnosticFiles(string folderPath)
            {
                File.WriteAllText(Path.Combine(folderPath, name), content);
            }
        }

        private class StateProvider : IDiagnosticStateProvider
        {
            public void CreateStateReport(TextWriter textWriter)
            {
                textWriter.Write("queue empty");
            }
        }

        [Fact]
        public void AppStateHoldsTheCommonStateBesideEachProvidersState()
        {
            var report = new DiagnosticReportBuilder()
                .IncludeAppState(new IDiagnosticStateProvider[] { new StateProvider() })
                .Build("test", CancellationToken.None);

            try
            {
                var appState = new MemoryStream();
                // The outer report is opened first, and its inner AppState.txt.zip entry is
                // extracted into memory to be read as a zip of its own.
                using (var zip = ZipFile.Read(report.FullPath))
                {
                    zip["AppState.txt.zip"].Extract(appState);
                }
                // Extract leaves the stream at its end, so it is rewound before the inner zip is
                // read.
                appState.Position = 0;
                using (var zip = ZipFile.Read(appState))
                {
                    Assert.Contains("AppState.txt", zip.EntryFileNames);
                    using (var reader = new StreamReader(zip["AppState.txt"].OpenReader()))
                    {
                        // The common state file is expected to begin with the text "Application
                        // state", apart from what any provider writes.
                        Assert.StartsWith("Application state", reader.ReadToEnd());
                    }
                    // Each provider gets its own entry, named "AppState-" + the provider type's
                    // full name + ".txt"; for this nested class that name is
                    // "AppState-Sync.Tests.CoreCommon.DiagnosticReportBuilderTests+StateProvider.txt",
                    // because .NET joins nested type names with "+".
                    using (var reader = new StreamReader(zip["AppState-" + typeof(StateProvider).FullName + ".txt"].OpenReader()))
                    {
                        Assert.Contains("queue empty", reader.ReadToEnd());
                    }
                }
            }
            finally
            {
                // Removes the report even when an assertion failed, so no report is left in the
                // output location.
                File.Delete(report.FullPath);
            }
        }

        [Fact]
        public void ZipHoldsWhatEveryProviderWrote()
        {
            var report = new DiagnosticReportBuilder()
                .AddDiagnosticProvider(new FileProvider("state.txt", "running"))
                .AddDiagnosticProvider(new FileProvider("version.txt", "1.2.3"))
                .Build("test", CancellationToken.None);

            try
            {
                // The Size the report gives must equal the length of the file on disk.
                Assert.Equal(new System.IO.FileInfo(report.FullPath).Length, report.Size);
                using (var zip = ZipFile.Read(report.FullPath))
                {
                    // Entry names are sorted before the comparison, so the order in which the
                    // providers wrote their files does not matter.
                    Assert.Equal(new[] { "state.txt", "version.txt" }, zip.Entries.Select(e => e.FileName).OrderBy(n => n));
                    using (var reader = new StreamReader(zip["version.txt"].OpenReader()))
                    {
                        Assert.Equal("1.2.3", reader.ReadToEnd());
                    }
                }
            }
            finally
            {
                File.Delete(report.FullPath);
            }
        }
    }
}

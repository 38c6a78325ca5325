/*
 * Carries out two client commands. The first starts a diagnostic report sent on the server's
 * behalf without waiting for it to finish. The second finds the faulted local file for a server
 * path and copies it to a path whose last segment is the file name plus a unique recovery suffix.
 * Both methods catch and log every exception instead of throwing, and the report's asynchronous
 * failures are logged through a continuation.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common.Diagnostics;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Indexer.Server;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Queries;

namespace Sync.Desktop.Core.Application.Impl
{
    public class ClientCommandProcessor : IClientCommandProcessor
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IHealthReportingService healthReportingService;
        private readonly IFileSystem fileSystem;
        private readonly IItemManager itemManager;

        public ClientCommandProcessor(IHealthReportingService healthReportingService, IFileSystem fileSystem, IItemManager itemManager)
        {
            Guard.NotNull(healthReportingService, "healthReportingService");
            Guard.NotNull(fileSystem, "fileSystem");
            Guard.NotNull(itemManager, "itemManager");

            this.healthReportingService = healthReportingService;
            this.fileSystem = fileSystem;
            this.itemManager = itemManager;
        }

        public void TrySendServerRequestedDiagnosticReport()
        {
            try
            {
                // The task is not awaited. The continuation runs only when the task faults and
                // logs its exception, while the catch below covers anything thrown before the task
                // is returned.
                this.healthReportingService.SendDiagnosticReportAsync(DiagnosticReportRequestOriginator.Server, CancellationToken.None).ContinueWith(x => Logger.Error(x.Exception, "Send diagnostic report failed"),
                    TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Failed to send server requested diagnostic report");
            }
        }

        public void TryReuploadFile(ServerPath serverPath)
        {
            try
            {
                // Matches only files whose server path equals the argument and whose local version
                // is in the Faulted state.
                IItemQueryWithOptions<IFile> reuploadFileQuery =
                    ItemQueries.Create<IFile>()
                        .Where(file => file.ServerPath == serverPath && file.LocalVersion.State == ItemVersionState.Faulted)
                        .BuildWithDefaultOptions();

                var files = this.itemManager.FindItems<IFile>(reuploadFileQuery);
                if (files.Length == 0)
                {
                    Logger.Error("Cannot find a local file for reupload. Server path: {0}", serverPath);
                    return;
                }

                // When several files match, only the first one returned is copied.
                LocalPath localPath = files.First().PathMapping.LocalPath;
                
                // The new last segment is the original name, then "_recovery_", then a GUID in "N"
                // format, which is 32 hex digits without hyphens. So a.txt becomes a.txt_recovery_
                // followed by those digits, and a fresh GUID keeps repeated calls from picking the
                // same name.
                LocalPath recoveryCopyLocalPath = localPath.ReplaceLastSegment(localPath.Name + "_recovery_" + Guid.NewGuid().ToString("N"));

                Logger.Debug("Creating recovery file '{0}'", recoveryCopyLocalPath);

                this.fileSystem.CopyFile(localPath, recoveryCopyLocalPath, false);
            }
            catch (Exception exception)
            {
                Logger.ErrorException(exception, "Failed to reupload file: '{0}'", serverPath);
            }
        }
    }
}

/*
 * Creates, updates and reads share permissions for a server item through the metadata service,
 * blocking on each asynchronous call with Await. Each operation first resolves the item's server
 * path to its metadata ID and throws InvalidOperationException when the server has no such object.
 * It then calls the service and turns the result into ExplicitPermissionInfo, using the web app
 * address read from the current configuration at call time.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.ExplicitPermissions;
using Sync.Common.Entities.FileSystem;
using Sync.Common.ServiceClients.Metadata;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Entities.Files;

namespace Sync.Desktop.Core.Storage.Impl
{
    public class ExplicitPermissionsManager : IExplicitPermissionsManager
    {
        private readonly IMetadataServiceClient metadataServiceClient;
        private readonly IConfigurationManager configurationManager;
        /// <summary>
        /// Only CreateExplicitPermission writes to this log.
        /// </summary>
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        public ExplicitPermissionsManager(IConfigurationManager configurationManager, IMetadataServiceClient metadataServiceClient)
        {
            Guard.NotNull(configurationManager, "configurationManager");
            Guard.NotNull(metadataServiceClient, "metadataServiceClient");

            this.configurationManager = configurationManager;
            this.metadataServiceClient = metadataServiceClient;
        }

        public ExplicitPermissionInfo CreateExplicitPermission(
            ServerPath path,
            ExplicitPermissionType type,
            ExplicitPermissionLevel level,
            string password = null,
            DateTime? expirationDate = null)
        {
            Guard.NotNull(path, "path");

            Logger.Info("Creating explicit permission for {0} of type {1} of level {2}", path, type, level);

            // Await blocks the calling thread until the lookup finishes, so these methods are
            // synchronous for their callers.
            var metadata = metadataServiceClient.FindFileSystemObjectByOwnerPath(path.ToString()).Await();

            if (metadata == null)
            {
                throw new InvalidOperationException("File system object metadata not found on server");
            }

            // The password and expiration date may be null, and they are passed on as given, in
            // this argument order.
            var request = new PostExplicitPermissionRequest(metadata.ID, type, level, expirationDate, password);

            // The web app address is read on every call, so a change to the configuration takes
            // effect on the next request.
            return metadataServiceClient.CreateExplicitPermission(request)
                .Await()
                .ToExplicitPermissionInfo(this.configurationManager.CurrentConfiguration.Service.WebAppUri.ToString(), path);
        }

        public ExplicitPermissionInfo UpdateExplicitPermissionPassword(string explicitPermissionId, ServerPath path, string password)
        {
            Guard.NotNullOrEmpty(explicitPermissionId, "explicitPermissionId");
            Guard.NotNull(path, "path");

            var metadata = metadataServiceClient.FindFileSystemObjectByOwnerPath(path.ToString()).Await();

            if (metadata == null)
            {
                throw new InvalidOperationException("File system object metadata not found on server");
            }

            // The request carries the item's ID and the new password, and its middle field is left
            // null.
            var request = new PatchExplicitPermissionRequest(metadata.ID, null, password);

            // The caller's permission ID selects which permission is updated, while the path
            // serves for the ID lookup and as the path in the returned info.
            return metadataServiceClient.UpdateExplicitPermission(explicitPermissionId, request)
                .Await()
                .ToExplicitPermissionInfo(this.configurationManager.CurrentConfiguration.Service.WebAppUri.ToString(), path);
        }

        public List<ExplicitPermissionInfo> GetExplicitPermissions(ServerPath path, ExplicitPermissionType type, ExplicitPermissionLevel level)
        {
            Guard.NotNull(path, "path");

            var metadata = metadataServiceClient.FindFileSystemObjectByOwnerPath(path.ToString()).Await();

            if (metadata == null)
            {
                throw new InvalidOperationException("File system object metadata not found on server");
            }

            // The service filters by type and the level filter is applied here, so only the first
            // permission at that level is kept and any others are dropped.
            var explicitPermission = metadataServiceClient.GetExplicitPermissions(metadata.ID, type)
                .Await()
                .FirstOrDefault(p => p.Level == level);

            var info = new List<ExplicitPermissionInfo>();

            if (explicitPermission != null)
            {
                info.Add(explicitPermission.ToExplicitPermissionInfo(
                    this.configurationManager.CurrentConfiguration.Service.WebAppUri.ToString(), path));
            }

            // The list is empty when no permission matches the level and otherwise holds exactly
            // one entry.
            return info;
        }
    }
}

/*
 * Converts a server explicit permission into the client's info object, building its share link
 * from the web app address. If that address has no trailing slash, one is added, then "s/" and the
 * id are appended.
 */
using Sync.Common.Entities.ExplicitPermissions;
using System;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Application.Entities;

namespace Sync.Desktop.Core.Storage.Impl
{
    public static class ExplicitPermissionExtensions
    {
        private static readonly string ExternalShareString = "externalshare_";

        public static ExplicitPermissionInfo ToExplicitPermissionInfo(
            this ExplicitPermission explicitPermission,
            string webAppUri,
            ServerPath itemServerPath)
        {
            var shareLink = webAppUri;

            if (!shareLink.EndsWith("/"))
            {
                shareLink += '/';
            }

            // An id that begins with "externalshare_" loses that prefix in the link only, so
            // "externalshare_abc" yields a link ending in "s/abc", while the info object keeps the
            // full Id.
            var id = explicitPermission.Id.StartsWith(ExternalShareString) ? explicitPermission.Id.Remove(0, ExternalShareString.Length) : explicitPermission.Id;

            shareLink += "s/" + id;

            var info = new ExplicitPermissionInfo(
                explicitPermission.Id,
                shareLink,
                explicitPermission.Password,
                itemServerPath.ToString(),
                explicitPermission.ExpirationDate);

            return info;
        }
    }
}

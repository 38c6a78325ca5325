/*
 * Links paths to item version types in both directions: a path's runtime type tells whether it is
 * the server or local version, and a version type selects the matching path from a path mapping.
 * Unknown path types and version types throw.
 */
#region Usings

using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils;
using Sync.Common.Utils.TypeSwitch;
using Sync.Desktop.Core.Items;

#endregion

namespace Sync.Desktop.Core.Items.Extensions
{
    public static class PathExtensions
    {
        #region Class Methods

        public static ItemVersionType GetCorrespondingVersionType(this Path path)
        {
            Guard.NotNull(path, "path");

            // A ServerPath gives Server and a LocalPath gives Local; any other Path subtype throws
            // with "Invalid path type.".
            return Switch<ItemVersionType>.OnType(path)
                .Case((ServerPath serverPath) => ItemVersionType.Server)
                .Case((LocalPath localPath) => ItemVersionType.Local)
                .OtherwiseThrow("Invalid path type.")
                .Result;
        }

        public static Path GetPathByVersionType(this PathMapping pathMapping, ItemVersionType versionType)
        {
            Guard.NotNull(pathMapping, "pathMapping");

            // Server picks the mapping's server path and Local its local path, so
            // GetPathByVersionType(m, p.GetCorrespondingVersionType()) returns the path on the
            // same side as p.
            switch (versionType)
            {
                case ItemVersionType.Server:
                    return pathMapping.ServerPath;
                case ItemVersionType.Local:
                    return pathMapping.LocalPath;
                default:
                    throw new ArgumentOutOfRangeException("versionType");
            }
        }

        #endregion
    }
}

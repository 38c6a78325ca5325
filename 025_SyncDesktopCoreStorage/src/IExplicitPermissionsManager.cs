/*
 * Declares how explicit permissions on a server path are created with an optional password and
 * expiration date, how one is re-passworded by its id, and how they are listed by type and level.
 */
using System;
using System.Collections.Generic;

using Sync.Common.Entities.ExplicitPermissions;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Application.Entities;

namespace Sync.Desktop.Core.Storage
{
    public interface IExplicitPermissionsManager
    {
        ExplicitPermissionInfo CreateExplicitPermission(ServerPath path, ExplicitPermissionType type, ExplicitPermissionLevel level, string password = null, DateTime? expirationDate = null);
        ExplicitPermissionInfo UpdateExplicitPermissionPassword(string explicitPermissionId, ServerPath path, string password);
        List<ExplicitPermissionInfo> GetExplicitPermissions(ServerPath path, ExplicitPermissionType type, ExplicitPermissionLevel level);
    }
}

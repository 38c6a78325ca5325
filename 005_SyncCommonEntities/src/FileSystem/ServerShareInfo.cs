/*
 * Describes a share on a server entry. It adds to ServerFileSystemEntryInfo whether the grantee
 * was notified, the granted permission level and a date, and always reports its EntryType as
 * Share. The path, deletion flag, last modifier, tags and permissions go to the base constructor.
 */
namespace Sync.Common.Entities.FileSystem
{
    using System;
    using System.Collections.Generic;

    using Sync.Common.Entities.Identities;
    using Sync.Common.Entities.Permissions;

    public class ServerShareInfo : ServerFileSystemEntryInfo
    {
        public ServerShareInfo(
                ServerPath serverPath,
                bool isDeleted,
                bool isGranteeNotified,
                PermissionLevel permissionLevel,
                DateTime date,
                GuidIdentity lastModifierIdentity = null,
                string[] tags = null,
                IEnumerable<Permission> permissions = null)
            : base(serverPath, isDeleted, lastModifierIdentity, tags, permissions)
        {
            // These three values are set only here; their setters are private, so the object is
            // read-only to callers.
            IsGranteeNotified = isGranteeNotified;
            PermissionLevel = permissionLevel;
            Date = date;
        }

        public bool IsGranteeNotified { get; private set; }

        public PermissionLevel PermissionLevel { get; private set; }

        public DateTime Date { get; private set; }

        public override ServerFileSystemEntryType EntryType
        {
            get
            {
                return ServerFileSystemEntryType.Share;
            }
        }
    }
}

/*
 * Translates the server's string vocabulary into local enums and back, and holds the date formats
 * for server timestamps. Incoming strings are lower-cased before matching, so "FULL_CONTROL" and
 * "full_control" map alike. Any unknown value throws ArgumentOutOfRangeException. The permission
 * mapping is lossy: "preview" reads as View and "write_only" as Modify, but converting back yields
 * "read" and "write".
 */
namespace Sync.Common.Entities.FileSystem
{
    using System;

    using Sync.Common.Entities.Permissions;

    public static class ServerFormats
    {
        // Examples:
        //      Thu, 16 Oct 2014 00:55:18 GMT
        public static readonly string Rfc1123PrimaryDateTimeFormat = "R";
        /// <summary>
        /// Holds two accepted formats. The first ends in a literal "UTC" instead of "GMT". The
        /// second is the standard "R" pattern, as in the example above.
        /// </summary>
        public static readonly string[] Rfc1123DateTimeFormats = new[]
                                                                     {
                                                                         @"ddd, dd MMM yyyy HH':'mm':'ss 'UTC'",
                                                                         Rfc1123PrimaryDateTimeFormat
                                                                     };

        public static PermissionLevel ConvertFromServerPermissionLevel(string serverPermissionLevel)
        {
            // ToLower uses the current culture, and a null argument throws before any case is
            // tried.
            switch (serverPermissionLevel.ToLower())
            {
                case "read":
                case "preview":
                    return PermissionLevel.View;
                case "write":
                case "write_only":
                    return PermissionLevel.Modify;
                case "full_control":
                    return PermissionLevel.FullControl;
                case "owner":
                    return PermissionLevel.Owner;
                default:
                    throw new ArgumentOutOfRangeException("serverPermissionLevel", serverPermissionLevel, "unexpected value");
            }
        }

        public static string ConvertToServerPermissionLevel(PermissionLevel permissionLevel)
        {
            switch (permissionLevel)
            {
                case PermissionLevel.View:
                    return "read";
                case PermissionLevel.Modify:
                    return "write";
                case PermissionLevel.FullControl:
                    return "full_control";
                case PermissionLevel.Owner:
                    return "owner";
                default:
                    // This branch is reached only by a value outside the four named levels, such
                    // as an integer cast to PermissionLevel.
                    throw new ArgumentOutOfRangeException("permissionLevel");
            }
        }

         /// <summary>
         /// Only "file" and "folder" are recognised, in any letter case.
         /// </summary>
         public static FileSystemEntryType ConvertFromFileSystemEntryType(string entityType)
        {
            switch (entityType.ToLower())
            {
                case "file":
                    return FileSystemEntryType.File;
                case "folder":
                    return FileSystemEntryType.Folder;
                default:
                    throw new ArgumentOutOfRangeException("entityType", entityType, "unexpected value");
            }
        }
    }
}

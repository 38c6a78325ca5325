/*
 * Describes a folder entry on the server, adding only an optional upload date to the shared base
 * data. Equality and hashing are exactly those of the base, IsDeleted and ServerPath, plus the
 * exact-type check. A folder therefore never equals a file or link at the same path, and the
 * upload date has no effect on comparison.
 */
using System;
using System.Collections.Generic;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Permissions;
using Sync.Common.Utils.Extensions;

namespace Sync.Common.Entities.FileSystem
{
  /// <summary>
  /// Class representing a folder at the server filesystem.
  /// </summary>
  public class ServerFolderInfo : ServerFileSystemEntryInfo
  {
    private DateTime? uploadDate;

    /// <summary>
    /// Creates a new instance of the <see cref="ServerFolderInfo"/> class.
    /// </summary>
    /// <param name="serverPath"><see cref="ServerPath"/> of the folder.</param>
    /// <param name="isDeleted">Indicates whether the folder is deleted.</param>
    /// <param name="tags">Tags of the entry.</param>
    /// <param name="lastModifierIdentity">The identity of the user who last modified the folder.</param>
    /// <param name="permissions">The permissions of the folder.</param>
    /// <param name="uploadDate">The date when the folder has been uploaded.</param>
    public ServerFolderInfo(ServerPath serverPath, bool isDeleted, string[] tags, GuidIdentity lastModifierIdentity, IEnumerable<Permission> permissions = null, DateTime? uploadDate = null)
      : base(serverPath, isDeleted, lastModifierIdentity, tags, permissions)
    {
      // Writes the field directly, so the date is kept as passed and skips the RoundToSeconds step
      // in the UploadDate setter.
      this.uploadDate = uploadDate;
    }

    public override ServerFileSystemEntryType EntryType
    {
      get { return ServerFileSystemEntryType.Folder; }
    }

    /// <summary>
    /// Gets the date when the folder has been uploaded.
    /// </summary>
    public DateTime? UploadDate
    {
      get { return this.uploadDate; }
      // A null value stays null; a present date is stored as its RoundToSeconds result.
      private set { this.uploadDate = value.HasValue ? value.Value.RoundToSeconds() : (DateTime?) null; }
    }

    public static bool operator ==(ServerFolderInfo left, ServerFolderInfo right)
    {
      return object.Equals(left, right);
    }

    public static bool operator !=(ServerFolderInfo left, ServerFolderInfo right)
    {
      return !object.Equals(left, right);
    }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj))
        return false;
      if (ReferenceEquals(this, obj))
        return true;
      // The type check runs before the cast, so the cast below cannot fail.
      if (obj.GetType() != this.GetType())
        return false;
      return this.Equals((ServerFolderInfo) obj);
    }

    public override int GetHashCode()
    {
      // Reuses the base hash because this type's equality adds no fields of its own.
      return base.GetHashCode();
    }

    protected bool Equals(ServerFolderInfo other)
    {
      return base.Equals((ServerFileSystemEntryInfo) other);
    }
  }
}

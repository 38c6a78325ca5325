/*
 * Describes one file entry on the server. It adds modification date, size, hash, version number,
 * crypto key id, details and upload date to the path, deletion flag, tags and permissions kept by
 * ServerFileSystemEntryInfo. Both dates pass through RoundToSeconds when set, so every instance
 * holds its dates in that form. Equality runs the base comparison first and then checks the file's
 * own fields, and GetHashCode mixes in the same fields, so equal instances hash alike. UploadDate
 * and CryptoKeyID are stored but take no part in equality, hashing or ToString.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Permissions;
using Sync.Common.Utils.Extensions;

namespace Sync.Common.Entities.FileSystem
{
  /// <summary>
  /// Class representing a file at the server filesystem.
  /// </summary>
  public class ServerFileInfo : ServerFileSystemEntryInfo
  {
    /// <summary>
    /// Backing field that is written only through the LastModifiedDate setter, so it always holds
    /// the RoundToSeconds result.
    /// </summary>
    private DateTime lastModifiedDate;
    private DateTime? uploadDate;

    /// <summary>
    /// Creates a new instance of the <see cref="ServerFileInfo"/> class.
    /// </summary>
    /// <param name="serverPath"><see cref="ServerPath"/> of the file.</param>
    /// <param name="isDeleted">Indicates whether the file is deleted.</param>
    /// <param name="lastModifiedDate">Last modified date of the file.</param>
    /// <param name="size">Size of the file.</param>
    /// <param name="hash">Hash of the file.</param>
    /// <param name="versionNumber">The version of the file.</param>
    /// <param name="lastModifierIdentity">The identity of the user who last modified the file.</param>
    /// <param name="tags">Tags of the file.</param>
    /// <param name="permissions">Permissions for the file.</param>
    /// <param name="details">The details of the file</param>
    /// <param name="uploadDate">The date when the file was uploaded</param>
    public ServerFileInfo(
      ServerPath serverPath,
      bool isDeleted,
      DateTime lastModifiedDate,
      long size,
      FileHash hash,
      int versionNumber = 0,
      GuidIdentity lastModifierIdentity = null,
      string[] tags = null,
      System.Collections.Generic.IEnumerable<Permission> permissions = null,
      ServerFileDetails details = null,
      DateTime? uploadDate = null) :
      base(serverPath, isDeleted, lastModifierIdentity, tags, permissions)
    {
      // These assignments go through the private setters rather than the fields, and that is what
      // applies RoundToSeconds to the incoming dates.
      LastModifiedDate = lastModifiedDate;
      Size = size;
      Hash = hash;
      VersionNumber = versionNumber;
      Details = details;
      UploadDate = uploadDate;
    }

    /// <summary>
    /// This constructor will soon be deprecated. It is kept temporarily to avoid breaking changes to existing code.
    /// </summary>
    [Obsolete("Please use the constructor without the cryptoKeyVersion parameter.")]
    public ServerFileInfo(
      ServerPath serverPath,
      bool isDeleted,
      DateTime lastModifiedDate,
      long size,
      FileHash hash,
      int versionNumber,
      string cryptoKeyVersion,
      string[] tags,
      GuidIdentity userIdentity = null,
      System.Collections.Generic.IEnumerable<Permission> permissions = null,
      ServerFileDetails details = null,
      DateTime? uploadDate = null)
      : this(
        serverPath,
        isDeleted,
        lastModifiedDate,
        size,
        hash,
        versionNumber,
        userIdentity,
        tags,
        permissions,
        details,
        uploadDate
      )
    {
      // This runs after the chained constructor has set every other property. The chained call
      // passes userIdentity as lastModifierIdentity and moves it ahead of tags to fit the other
      // constructor's parameter order. The other constructor never sets CryptoKeyID, so the value
      // stays null there.
      this.CryptoKeyID = cryptoKeyVersion;
    }

    public override ServerFileSystemEntryType EntryType
    {
      get { return ServerFileSystemEntryType.File; }
    }

    /// <summary>
    /// Gets the timestamp of the file's last modification.
    /// </summary>
    public DateTime LastModifiedDate
    {
      get { return this.lastModifiedDate; }
      private set { this.lastModifiedDate = value.RoundToSeconds(); }
    }

    public DateTime? UploadDate
    {
      get { return this.uploadDate; }
      // A null date is kept as null and is not rounded; a present date is stored as its
      // RoundToSeconds result.
      private set { this.uploadDate = value.HasValue ? value.Value.RoundToSeconds() : (DateTime?) null; }
    }

    /// <summary>
    /// Gets the size of the file.
    /// </summary>
    public long Size { get; private set; }

    /// <summary>
    /// Gets the hash of the file.
    /// </summary>
    public FileHash Hash { get; private set; }

    /// <summary>
    /// Gets the current version number of the file.
    /// </summary>
    public int VersionNumber { get; private set; }

    /// <summary>
    /// Gets the id of the crypto key that was used to encrypt the file.
    /// </summary>
    public string CryptoKeyID { get; private set; }

    /// <summary>
    /// Gets the details of the file state.
    /// </summary>
    public ServerFileDetails Details { get; private set; }

    public static bool operator ==(ServerFileInfo left, ServerFileInfo right)
    {
      // object.Equals returns true when both sides are null and false when only one is; otherwise
      // it calls the overridden Equals. Because of this the operator never throws on null
      // operands.
      return object.Equals(left, right);
    }

    public static bool operator !=(ServerFileInfo left, ServerFileInfo right)
    {
      return !object.Equals(left, right);
    }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj))
        return false;
      if (ReferenceEquals(this, obj))
        return true;
      // The runtime types must match exactly, so an instance of a type derived from ServerFileInfo
      // never equals a plain ServerFileInfo, even when every field is the same.
      if (obj.GetType() != this.GetType())
        return false;
      return this.Equals((ServerFileInfo) obj);
    }

    public override int GetHashCode()
    {
      // Starts from the base hash of IsDeleted and ServerPath and folds in each compared field as
      // hash * 397 ^ next, where * binds tighter than ^. A null Hash or Details adds 0. For
      // example, a base hash of 1 and a date hash of 2 give 1 * 397 ^ 2 = 399 before the Hash
      // step. Only fields that Equals compares are mixed in, which keeps equal instances on equal
      // hashes.
      return ((((base.GetHashCode() * 397 ^ this.LastModifiedDate.GetHashCode()) * 397 ^ (Hash != null
                                                                                            ? Hash.GetHashCode()
                                                                                            : 0)) * 397 ^ this.Size
                                                                                                         .GetHashCode())
                                                                                                      * 397 ^
                                                                                                      this
                                                                                                        .VersionNumber)
                                                                                                     * 397 ^
                                                                                                     (Details != null
                                                                                                        ? Details
                                                                                                          .GetHashCode()
                                                                                                        : 0);
    }

    public override string ToString()
    {
      // Puts the base ToString output first, then appends the file's own compared fields in the
      // order shown.
      return string.Format(
        "{0}, EntryType: {1}, Hash: {2}, LastModifiedDate: {3}, Size: {4}, VersionNumber: {5}, Details: {6}",
        base.ToString(), this.EntryType, this.Hash, this.LastModifiedDate,
        this.Size, this.VersionNumber, this.Details);
    }

    protected bool Equals(ServerFileInfo other)
    {
      // This is reached only after Equals(object) has checked the type, so other is non-null. The
      // base check runs first, and the && chain stops at the first mismatch. Hash and Details go
      // through the static object.Equals, which treats two nulls as equal.
      if (base.Equals((ServerFileSystemEntryInfo) other) && LastModifiedDate.Equals(other.LastModifiedDate) &&
          Equals(Hash, other.Hash) && Size == other.Size && VersionNumber == other.VersionNumber)
        return Equals(Details, other.Details);
      return false;
    }
  }
}

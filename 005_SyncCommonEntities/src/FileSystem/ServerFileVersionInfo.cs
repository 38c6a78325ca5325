/*
 * Describes one past version of a file: hash, author, size, version number, and the modification
 * and upload dates. All values are fixed in the constructor. Equality and hashing cover the author
 * name and identity, the hash and both dates; Size and VersionNumber are not among them.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.Identities;

namespace Sync.Common.Entities.FileSystem
{
  public class ServerFileVersionInfo
  {
    public ServerFileVersionInfo(FileHash hash, DateTime lastModifiedDate, GuidIdentity authorIdentity, string authorDisplayName, long size, int versionNumber, DateTime uploadDate)
    {
      // Hash, identity and display name must be non-null, and versionNumber must be above zero.
      // Guard.Requires rejects 0 or a negative value before any property is set.
      Guard.NotNull(hash, nameof(hash));
      Guard.NotNull(authorIdentity, nameof(authorIdentity));
      Guard.NotNull(authorDisplayName, nameof(authorDisplayName));
      Guard.Requires(versionNumber > 0, nameof(versionNumber));

      this.Hash = hash;
      // The dates are stored exactly as passed, with no RoundToSeconds step, so equality compares
      // them at full DateTime precision.
      this.LastModifiedDate = lastModifiedDate;
      this.AuthorDisplayName = authorDisplayName;
      this.AuthorIdentity = authorIdentity;
      this.Size = size;
      this.VersionNumber = versionNumber;
      this.UploadDate = uploadDate;
    }

    public string AuthorDisplayName { get; private set; }

    public GuidIdentity AuthorIdentity { get; private set; }

    public FileHash Hash { get; private set; }

    public long Size { get; private set; }

    public int VersionNumber { get; private set; }

    /// <summary>
    /// Gets the date when the file has been last modified.
    /// </summary>
    public DateTime LastModifiedDate { get; private set; }

    /// <summary>
    /// Gets the date when the version has been uploaded.
    /// </summary>
    public DateTime UploadDate { get; private set; }

    public static bool operator ==(ServerFileVersionInfo left, ServerFileVersionInfo right)
    {
      // Goes through object.Equals, so null operands compare without throwing.
      return object.Equals(left, right);
    }

    public static bool operator !=(ServerFileVersionInfo left, ServerFileVersionInfo right)
    {
      return !object.Equals(left, right);
    }

    public override bool Equals(object obj)
    {
      if (object.ReferenceEquals(null, obj))
        return false;
      if (object.ReferenceEquals(this, obj))
        return true;
      if (obj.GetType() != this.GetType())
        return false;
      return this.Equals((ServerFileVersionInfo) obj);
    }

    public override int GetHashCode()
    {
      // Folds AuthorDisplayName, AuthorIdentity, Hash, LastModifiedDate and UploadDate together as
      // hash * 397 ^ next. The null checks give 0 for absent references.
      return (((((this.AuthorDisplayName != null ? this.AuthorDisplayName.GetHashCode() : 0) * 397 ^
                (this.AuthorIdentity != null ? this.AuthorIdentity.GetHashCode() : 0)) * 397) ^
              (Hash != null ? Hash.GetHashCode() : 0)) * 397 ^ this.LastModifiedDate.GetHashCode()) * 397 ^
             this.UploadDate.GetHashCode();
    }

    public override string ToString()
    {
      return string.Format(
        "LastModifiedDate: {0}, Hash: {1}, AuthorIdentity: {2}, AuthorDisplayName: {3}, Size: {4}, UploadDate: {5}",
        LastModifiedDate, Hash, AuthorIdentity, AuthorDisplayName, Size, UploadDate);
    }

    protected bool Equals(ServerFileVersionInfo other)
    {
      // Every comparison must hold, and the && chain stops at the first mismatch. string.Equals
      // compares the display names ordinally.
      if (string.Equals(this.AuthorDisplayName, other.AuthorDisplayName) && object.Equals(this.AuthorIdentity, other.AuthorIdentity) && (object.Equals(Hash, other.Hash) && this.LastModifiedDate.Equals(other.LastModifiedDate)))
        return this.UploadDate.Equals(other.UploadDate);
      return false;
    }
  }
}

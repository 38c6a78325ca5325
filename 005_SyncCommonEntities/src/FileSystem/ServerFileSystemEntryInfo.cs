/*
 * Abstract base holding what every server entry shares: path, deletion flag, last modifier, tags,
 * permissions and search highlight data. Subclasses supply EntryType and call this constructor.
 * They then build their own equality on top of the protected Equals here, which compares only
 * IsDeleted and ServerPath.
 */
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Contracts;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Permissions;

namespace Sync.Common.Entities.FileSystem
{
  /// <summary>
  /// Base class for all file system entries. Represents a generic file system entry type that exists on the server.
  /// </summary>
  public abstract class ServerFileSystemEntryInfo
  {
    /// <summary>
    /// Snapshot of the permissions passed to the constructor. It stays null when none were given,
    /// so Permissions then returns null rather than an empty sequence.
    /// </summary>
    private readonly Permission[] permissions;

    /// <summary>
    /// Gets the type of the entry.
    /// </summary>
    public abstract ServerFileSystemEntryType EntryType { get; }

    /// <summary>
    /// Creates a new instance of the <see cref="ServerFileSystemEntryInfo"/> class.
    /// </summary>
    /// <param name="serverPath">Path of the entry.</param>
    /// <param name="isDeleted">Indicates whether the entry is deleted.</param>
    /// <param name="lastModifierIdentity">The identity of the user who last modified the entry.</param>
    /// <param name="tags">Tags of the entry.</param>
    /// <param name="permissions">The permissions of the entry.</param>
    protected ServerFileSystemEntryInfo(
      ServerPath serverPath, bool isDeleted, GuidIdentity lastModifierIdentity, string[] tags, IEnumerable<Permission> permissions = null)
    {
      // Only serverPath is required; identity, tags and permissions may all be null.
      Guard.NotNull(serverPath, nameof(serverPath));

      ServerPath = serverPath;
      IsDeleted = isDeleted;
      LastModifierIdentity = lastModifierIdentity;
      Tags = tags;
      if (permissions != null)
      {
        // ToArray enumerates the source once and copies it, so later changes to the caller's
        // collection do not reach this entry.
        this.permissions = permissions.ToArray();
      }
    }

    /// <summary>
    /// Gets a value indicating whether the entry is deleted.
    /// </summary>
    public bool IsDeleted { get; private set; }

    /// <summary>
    /// Unlike the other properties, this has a public setter, so it can change after construction.
    /// It is not part of equality or hashing.
    /// </summary>
    public GuidIdentity LastModifierIdentity { get; set; }

    /// <summary>
    /// Gets the <see cref="ServerPath"/> of the entry.
    /// </summary>
    public ServerPath ServerPath { get; private set; }

    /// <summary>
    /// Gets the tags of the entry.
    /// </summary>
    public string[] Tags { get; private set; }

    public IEnumerable<Permission> Permissions
    {
      get { return this.permissions; }
    }

    /// <summary>
    /// Highlights and IsContentHighlighted can be set at any time and, like Tags and Permissions,
    /// are ignored by Equals and GetHashCode.
    /// </summary>
    public IEnumerable<HighlightStruct> Highlights { get; set; }
    public bool IsContentHighlighted { get; set; }

    public static bool operator ==(ServerFileSystemEntryInfo left, ServerFileSystemEntryInfo right)
    {
      return object.Equals(left, right);
    }

    public static bool operator !=(ServerFileSystemEntryInfo left, ServerFileSystemEntryInfo right)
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
      return this.Equals((ServerFileSystemEntryInfo) obj);
    }

    public override int GetHashCode()
    {
      // bool.GetHashCode gives 1 for true and 0 for false. A deleted entry therefore starts at 397
      // and a live one at 0 before the path hash is xored in.
      return this.IsDeleted.GetHashCode() * 397 ^ (this.ServerPath != null ? this.ServerPath.GetHashCode() : 0);
    }

    public override string ToString()
    {
      return string.Format(
        "EntryType: {0}, IsDeleted: {1}, ServerPath: {2}, Tags: {3}",
        this.EntryType, this.IsDeleted, this.ServerPath, this.Tags);
    }

    protected bool Equals(ServerFileSystemEntryInfo other)
    {
      // This method is not virtual; subclasses reach it through base.Equals after their own type
      // check.
      if (this.IsDeleted.Equals(other.IsDeleted))
        return object.Equals(this.ServerPath, other.ServerPath);
      return false;
    }
  }
}

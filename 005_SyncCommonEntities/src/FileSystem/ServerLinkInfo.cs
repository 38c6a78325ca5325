/*
 * Describes a link entry that points from its own server path to a target path, with a flag for
 * syncing by default. Equality adds TargetPath to the base check of IsDeleted and ServerPath;
 * IsSyncedByDefault is neither compared nor printed.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.Identities;

namespace Sync.Common.Entities.FileSystem
{
  /// <summary>
  /// Class representing a link.
  /// </summary>
  public class ServerLinkInfo : ServerFileSystemEntryInfo
  {
    /// <summary>
    /// Always passes false for isDeleted and no permissions, so a link is never marked deleted and
    /// its Permissions returns null. The base constructor checks serverPath before targetPath is
    /// checked here.
    /// </summary>
    public ServerLinkInfo(ServerPath serverPath, ServerPath targetPath, bool isSyncedByDefault, string[] tags, GuidIdentity lastModifierIdentity)
      : base(serverPath, false, lastModifierIdentity, tags)
    {
      Guard.NotNull(targetPath, nameof(targetPath));

      this.TargetPath = targetPath;
      this.IsSyncedByDefault = isSyncedByDefault;
    }

    public override ServerFileSystemEntryType EntryType
    {
      get { return ServerFileSystemEntryType.Link; }
    }

    public ServerPath TargetPath { get; private set; }
    public bool IsSyncedByDefault { get; private set; }

    public static bool operator ==(ServerLinkInfo left, ServerLinkInfo right)
    {
      return object.Equals(left, right);
    }

    public static bool operator !=(ServerLinkInfo left, ServerLinkInfo right)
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
      return this.Equals((ServerLinkInfo) obj);
    }

    public override int GetHashCode()
    {
      // Multiplies the base hash, which covers IsDeleted and ServerPath, by 397 and xors in the
      // TargetPath hash.
      return base.GetHashCode() * 397 ^ (this.TargetPath != null ? this.TargetPath.GetHashCode() : 0);
    }

    public override string ToString()
    {
      return string.Format("{0}, TargetPath: {1}", base.ToString(), this.TargetPath);
    }

    protected bool Equals(ServerLinkInfo other)
    {
      // TargetPath is compared only once the base fields match.
      if (base.Equals((ServerFileSystemEntryInfo) other))
        return object.Equals(this.TargetPath, other.TargetPath);
      return false;
    }
  }
}

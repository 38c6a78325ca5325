/*
 * Records who locked a server path and when, as an immutable value whose four properties all take
 * part in equality, hashing and ToString.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.Identities;

namespace Sync.Common.Entities.FileSystem
{
  public class ServerFileLock
  {
    /// <summary>
    /// Guard.NotNull checks path, identity and display name before anything is stored. lockDate is
    /// a DateTime value and is taken as given, with no rounding, so it compares at full precision.
    /// </summary>
    public ServerFileLock(ServerPath path, GuidIdentity lockerIdentity, string lockerDisplayName, System.DateTime lockDate)
    {
      Guard.NotNull(path, "path");
      Guard.NotNull(lockerIdentity, "lockerIdentity");
      Guard.NotNull(lockerDisplayName, "lockerDisplayName");

      this.Path = path;
      this.LockerIdentity = lockerIdentity;
      this.LockerDisplayName = lockerDisplayName;
      this.LockDate = lockDate;
    }

    public ServerPath Path { get; private set; }

    public GuidIdentity LockerIdentity { get; private set; }

    public string LockerDisplayName { get; private set; }

    public System.DateTime LockDate { get; private set; }

    public static bool operator ==(ServerFileLock left, ServerFileLock right)
    {
      // Handles null through object.Equals: two nulls are equal, a single null is not, and
      // otherwise the overridden Equals decides.
      return object.Equals(left, right);
    }

    public static bool operator !=(ServerFileLock left, ServerFileLock right)
    {
      return !object.Equals(left, right);
    }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj))
        return false;
      if (ReferenceEquals(this, obj))
        return true;
      if (obj.GetType() != this.GetType())
        return false;
      return this.Equals((ServerFileLock)obj);
    }

    public override int GetHashCode()
    {
      // Mixes Path, LockerIdentity, LockerDisplayName and LockDate with the
      // multiply-by-397-then-xor pattern, using the same fields that Equals compares.
      return (((((this.Path != null ? this.Path.GetHashCode() : 0) * 397) ^
               (this.LockerIdentity != null ? this.LockerIdentity.GetHashCode() : 0)) * 397) ^
             (this.LockerDisplayName != null ? this.LockerDisplayName.GetHashCode() : 0)) * 397 ^
             this.LockDate.GetHashCode();
    }

    public override string ToString()
    {
      return string.Format("Path: {0}, LockerIdentity: {1}, LockerDisplayName: {2}, LockDate: {3}", this.Path, this.LockerIdentity, this.LockerDisplayName, this.LockDate);
    }

    protected bool Equals(ServerFileLock other)
    {
      // All four fields must match. The display names are compared with string.Equals, which is
      // ordinal and case-sensitive.
      if (object.Equals(this.Path, other.Path) && object.Equals(this.LockerIdentity, other.LockerIdentity) && string.Equals(this.LockerDisplayName, other.LockerDisplayName))
        return this.LockDate.Equals(other.LockDate);
      return false;
    }
  }
}

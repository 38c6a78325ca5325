/*
 * Links a local folder to a server folder path that is given relative to an effective server
 * folder, and marks whether it is the sync folder. The class is sealed and compares by value over
 * all three properties.
 */
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Application.Entities
{
    public sealed class MappingInfo
    {
        public LocalPath LocalPath
        {
            get; 
            set;
        }

        public string RelativeEffectiveServerFolderPath
        {
            get;
            set;
        }

        public bool IsSyncFolder
        {
            get; 
            set;
        }

        public static bool operator ==(MappingInfo left, MappingInfo right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(MappingInfo left, MappingInfo right)
        {
            return !Equals(left, right);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (this == obj)
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((MappingInfo)obj);
        }

        public override string ToString()
        {
            // A null relative path prints as empty text in the result.
            return string.Format("LocalPath: {0}, ", LocalPath) + 
                "RelativeEffectiveServerFolderPath: " + RelativeEffectiveServerFolderPath + ", " + 
                string.Format("IsSyncFolder: {0}", IsSyncFolder);
        }

        public override int GetHashCode()
        {
            // A null LocalPath or null relative path adds 0. The relative path uses string's own
            // hash, which matches the case-sensitive comparison in Equals.
            return ((LocalPath != null
                         ? LocalPath.GetHashCode()
                         : 0) * 397 ^
                    (RelativeEffectiveServerFolderPath != null
                         ? RelativeEffectiveServerFolderPath.GetHashCode()
                         : 0)) * 397 ^ IsSyncFolder.GetHashCode();
        }

        private bool Equals(MappingInfo other)
        {
            // LocalPath goes through the static object.Equals, so two null paths are equal;
            // otherwise LocalPath's own Equals decides. The relative path must match exactly,
            // letter case included.
            return Equals(LocalPath, other.LocalPath) && string.Equals(RelativeEffectiveServerFolderPath, other.RelativeEffectiveServerFolderPath) && IsSyncFolder == other.IsSyncFolder;
        }
    }
}

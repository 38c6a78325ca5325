namespace Sync.Common.Entities.FileSystem
{
    using System;

    using Sync.Common.Utils;

    /// <summary>
    /// Compares file names as HFS+ does: in decomposed form (NFD) and case-insensitively.
    /// </summary>
    public sealed class HfsPlusSpecificStringComparer : StringComparer
    {
        public override int Compare(string x, string y)
        {
            return UnicodeStringComparer.NormalizedIgnoreCase.Compare(x, y);
        }

        public override bool Equals(string x, string y)
        {
            return UnicodeStringComparer.NormalizedIgnoreCase.Equals(x, y);
        }

        public override int GetHashCode(string obj)
        {
            return UnicodeStringComparer.NormalizedIgnoreCase.GetHashCode(obj);
        }
    }
}

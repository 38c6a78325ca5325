namespace Sync.Common.Entities.FileSystem
{
    using System;
    using System.Text;

    using Sync.Common.Utils.Extensions;

    /// <summary>
    /// Compares file names as HFS+ does: in decomposed form (NFD) and case-insensitively.
    /// </summary>
    public sealed class HfsPlusSpecificStringComparer : StringComparer
    {
        public override int Compare(string x, string y)
        {
            return OrdinalIgnoreCase.Compare(Decompose(x), Decompose(y));
        }

        public override bool Equals(string x, string y)
        {
            return OrdinalIgnoreCase.Equals(Decompose(x), Decompose(y));
        }

        public override int GetHashCode(string obj)
        {
            return OrdinalIgnoreCase.GetHashCode(Decompose(obj));
        }

        private static string Decompose(string value)
        {
            string decomposed;
            return value != null && value.TryNormalize(NormalizationForm.FormD, out decomposed) ? decomposed : value;
        }
    }
}

/*
 * Maps a namespace value to its object-name prefix. None gives an empty string, and any other
 * member gives its name followed by a backslash.
 */
namespace Sync.Desktop.Core.Common.Interprocess
{
    public static class KernelObjectNamespaceExtensions
    {
        public static string GetPrefix(this KernelObjectNamespace ns)
        {
            if (ns == KernelObjectNamespace.None)
            {
                return string.Empty;
            }

            return string.Format(@"{0}\", ns);
        }
    }
}

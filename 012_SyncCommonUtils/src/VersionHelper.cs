/*
 * Returns the containing assembly's version as major.minor.build, dropping the revision.
 */
using System.Reflection;

namespace Sync.Common.Utils
{
    public class VersionHelper
    {
        public static string GetProductVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
        }
    }
}

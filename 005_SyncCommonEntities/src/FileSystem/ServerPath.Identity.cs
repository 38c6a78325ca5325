namespace Sync.Common.Entities.FileSystem
{
    using System.Linq;

    using Sync.Common.Entities.Identities;

    public sealed partial class ServerPath
    {
        /// <summary>
        /// Creates the path of the file space of the specified user, or of a folder in it.
        /// </summary>
        public ServerPath(Identity identity, params string[] names)
            : this(SeparatorString + string.Join(SeparatorString, new[] { identity.Value }.Concat(names)))
        {
        }
    }
}

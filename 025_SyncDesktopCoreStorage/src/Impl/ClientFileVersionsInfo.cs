using System.Collections.Generic;
using System.Linq;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Application.Entities;

namespace Sync.Desktop.Core.Storage.Impl
{
    /// <summary>
    /// Information related to the latest version of file available on server. Used in situations where
    /// the second or later edit of has occurred, but no subsequent save has been performed.
    /// </summary>
    public class ClientFileVersionsInfo
    {
        /// <param name="serverFilespaceRevision">Signifies the revision of the server filespace that
        /// serverFilespaceMetadata reflects. This information will be used by editor plugin to identify
        /// if up-to-date file version info is present.</param>
        /// <param name="fileVersions">File versions that arived before any save notifications (i.e.
        /// the ones that can be identified and saved :). Must contain at least one version.</param>
        public ClientFileVersionsInfo(long serverFilespaceRevision, IEnumerable<FileVersionInfo> fileVersions)
        {
            Guard.NotNull(fileVersions, "fileVersions");
            Guard.Requires(serverFilespaceRevision > 0, "serverFilespaceRevision", "serverFilespaceRevision > 0");

            this.ServerFilespaceRevision = serverFilespaceRevision;
            this.FileVersions = new List<FileVersionInfo>(
                fileVersions.OrderByDescending(x => x.VersionNumber));
        }

        private ClientFileVersionsInfo()
        {
            this.FileVersions = new List<FileVersionInfo>();
        }

        public long ServerFilespaceRevision { get; private set; }

        public ICollection<FileVersionInfo> FileVersions { get; private set; }

        public static ClientFileVersionsInfo Empty()
        {
            return new ClientFileVersionsInfo();
        }

        public ClientFileVersionsInfo CopyWithNewFilespaceRevision(long serverFileSpaceRevision)
        {
            return new ClientFileVersionsInfo(serverFileSpaceRevision, this.FileVersions);
        }
    }
}

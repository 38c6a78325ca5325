using Sync.Common.Contracts;
using System;

namespace Sync.Common.Entities.ServerTasks
{
    /// <summary>
    /// Parameters used for trash file task.
    /// 
    /// Contains either fileID or fileOwnerPath. Exists only to preserve backward compatibility
    /// with old client implementations.
    /// 
    /// Commands should make sure that only one of the the parameters is set.
    /// </summary>
    public class TrashFileServerTaskParameters
    {
        public TrashFileServerTaskParameters(string fileID, string fileOwnerPath, Int64? maxRevision = null)
        {
            Guard.Assert(!String.IsNullOrEmpty(fileID) || !String.IsNullOrEmpty(fileOwnerPath), "!string.IsNullOrEmpty(fileID) || !string.IsNullOrEmpty(fileOwnerPath)");

            FileID = fileID;
            FileOwnerPath = fileOwnerPath;
            MaxRevision = maxRevision;
        }

        public string FileID { get; private set; }

        public string FileOwnerPath { get; private set; }

        public Int64? MaxRevision { get; private set; }

        public static TrashFileServerTaskParameters WithFileID(string fileID, Int64? maxRevision = null)
        {
            return new TrashFileServerTaskParameters(fileID, null, maxRevision);
        }

        public static TrashFileServerTaskParameters WithFileOwnerPath(string fileOwnerPath, Int64? maxRevision = null)
        {
            return new TrashFileServerTaskParameters(null, fileOwnerPath, maxRevision);
        }
    }
}

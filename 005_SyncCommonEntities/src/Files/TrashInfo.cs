using System;

namespace Sync.Common.Entities.Files
{
    /// <summary>
    /// Tells when a file system object was moved to the trash.
    /// </summary>
    public class TrashInfo
    {
        public TrashInfo(DateTime trashedOn)
        {
            TrashedOn = trashedOn;
        }

        public DateTime TrashedOn { get; private set; }
    }
}

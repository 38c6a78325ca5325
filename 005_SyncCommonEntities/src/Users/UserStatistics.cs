using System;

namespace Sync.Common.Entities.Users
{
    public class UserStatistics
    {
        public UserStatistics() { }

        /// <summary>
        /// How many bytes user uses.
        /// </summary>
        public Int64 DiskUsageBytes { get; set; }
    }
}

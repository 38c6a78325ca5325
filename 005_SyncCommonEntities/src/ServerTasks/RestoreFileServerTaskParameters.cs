/*
 * Immutable input for a restore task: the file ID goes through Guard before it is stored, and the
 * date is kept as given.
 */
using Sync.Common.Contracts;
using System;

namespace Sync.Common.Entities.ServerTasks
{
    public class RestoreFileServerTaskParameters
    {
        public RestoreFileServerTaskParameters(string fileID, DateTime date)
        {
            Guard.NotNullOrEmpty(fileID, "fileID");

            FileID = fileID;
            Date = date;
        }

        public string FileID { get; private set; }

        public DateTime Date { get; private set; }
    }
}

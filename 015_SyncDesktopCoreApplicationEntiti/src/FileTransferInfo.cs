/*
 * Mutable record of one file transfer: its ID, status, progress percentage and target path.
 */
namespace Sync.Desktop.Core.Application.Entities
{
    public class FileTransferInfo
    {
        public string ID { get; set; }

        public FileTransferStatus Status { get; set; }

        public int ProgressPercentage { get; set; }

        public string TargetPath { get; set; }
    }
}

/*
 * Direction of a file transfer: Upload, Download or Unknown.
 */
namespace Sync.Desktop.Core.Application.Entities
{
    public enum FileTransferType
    {
        Upload,
        Download,
        Unknown
    }
}

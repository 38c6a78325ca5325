/*
 * Creates a server folder for a mail subject and returns a string. It also starts an upload of a
 * local file, described by server path, size, hash and last-modified time, and returns
 * FileTransferInfo.
 */
using System;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Application.Entities;

namespace Sync.Desktop.Core.Application
{
    public interface IMailAttachmentManager
    {
        string CreateServerFolderForMailMessageAttachments(string subject);

        FileTransferInfo BeginUploadMailAttachment(LocalPath localFilePath, string serverPath, long size, FileHash hash, DateTime lastModifiedDate);
    }
}

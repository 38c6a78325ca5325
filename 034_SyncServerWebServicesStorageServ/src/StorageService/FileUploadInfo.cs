/*
 * Records a completed upload: its size, file hash, uploader client id and an optional encryption
 * key id. The constructor checks the hash and size, but every property has a public setter, so
 * those checks hold only when the object is built. Equality, the hash code and ToString all use
 * size, hash and uploader id and ignore CryptoKeyID. Because the setters are public, changing any
 * of those three fields after the object is placed in a hashed collection changes its hash code.
 */
using System;
using Sync.Common.Contracts;

namespace Sync.Server.WebServices.StorageService.Client.StorageService
{
    /// <summary>
    /// Represents information about a successfully uploaded file
    /// </summary>
    public class FileUploadInfo
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="FileUploadInfo"/> class.
        /// </summary>
        /// <param name="uploadedFileSize">Size, in bytes, of uploaded file.</param>
        /// <param name="fileHash">Hash used for file identification</param>
        /// <param name="uploaderClientID">Uploader client id.</param>
        public FileUploadInfo(long uploadedFileSize, string fileHash, Guid uploaderClientID)
        {
            // The hash must be non-empty and the size non-negative. A zero-byte upload is
            // accepted.
            Guard.NotNullOrEmpty(fileHash, "fileHash");
            Guard.Requires(uploadedFileSize >= 0, "uploadedFileSize");

            UploadedFileSize = uploadedFileSize;
            FileHash = fileHash;
            UploaderClientID = uploaderClientID;
        }

        /// <summary>
        /// Hash used for file identification
        /// </summary>
        public string FileHash { get; set; }

        /// <summary>
        /// Size, in bytes, of uploaded file.
        /// </summary>
        public long UploadedFileSize { get; set; }

        /// <summary>
        /// Uploader client id.
        /// </summary>
        public Guid UploaderClientID { get; set; }

        /// <summary>
        /// ID of encryption key used to encrypt the file before uploading.
        /// </summary>
        public string CryptoKeyID { get; set; }

        #region Equality members

        public static bool operator ==(FileUploadInfo left, FileUploadInfo right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(FileUploadInfo left, FileUploadInfo right)
        {
            return !object.Equals(left, right);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((FileUploadInfo)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The null check is needed because the public setter can clear FileHash after
                // construction.
                var hashCode = (FileHash != null ? FileHash.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ UploadedFileSize.GetHashCode();
                hashCode = (hashCode * 397) ^ UploaderClientID.GetHashCode();
                return hashCode;
            }
        }

        public override string ToString()
        {
            return String.Format("UploadedFileSize: {0}, FileHash: {1}, UploaderClientID: {2}",
                UploadedFileSize, FileHash, UploaderClientID);
        }

        protected bool Equals(FileUploadInfo other)
        {
            // String.Equals compares ordinally and case-sensitively, so the hashes "ABC" and "abc"
            // make two instances unequal.
            return String.Equals(FileHash, other.FileHash) && UploadedFileSize == other.UploadedFileSize && UploaderClientID.Equals(other.UploaderClientID);
        }

        #endregion
    }
}

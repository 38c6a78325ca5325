/*
 * Describes a temporary file kept during one file transfer and derives its full path from the
 * storage folder, the transfer type and the file ID. The constructor computes Path once, and no
 * property can be changed after construction. Equality, the hash code and the text form all use
 * the same five values: ID, type, source hash, path and storage folder. The optional encrypted
 * transfer state is carried along but does not take part in any of them.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Application.Entities;


namespace Sync.Desktop.Core.Engine.Impl.Spooling
{
    public sealed class SpoolFileInfo : IEquatable<SpoolFileInfo>
    {
        public SpoolFileInfo(Guid fileID, FileTransferType transferType, FileHash sourceHash,
            LocalPath spoolStoragePath)
        {
            // Only the reference-type inputs are checked, so a null hash or folder throws here
            // before any property is set.
            Guard.NotNull(sourceHash, "sourceHash");
            Guard.NotNull(spoolStoragePath, "spoolStoragePath");

            FileID = fileID;
            TransferType = transferType;
            SourceHash = sourceHash;
            // Path is derived rather than passed in, so two instances with the same folder, type
            // and ID always get the same path.
            Path = spoolStoragePath.Append(GetSpoolFileName(fileID, transferType));
            SpoolStoragePath = spoolStoragePath;
        }

        public SpoolFileInfo(Guid fileID, FileTransferType transferType, FileHash sourceHash,
            LocalPath spoolStoragePath, string transferState)
            : this(fileID, transferType, sourceHash, spoolStoragePath)
        {
            // The chained constructor runs first, so this state is the only thing added on top of
            // the four-argument form.
            EncryptedFileTransferState = transferState;
        }


        public string EncryptedFileTransferState { get; private set; }

        public Guid FileID { get; private set; }

        public FileTransferType TransferType { get; private set; }

        public FileHash SourceHash { get; private set; }

        public LocalPath Path { get; private set; }

        public LocalPath SpoolStoragePath { get; private set; }

        public static bool operator ==(SpoolFileInfo left, SpoolFileInfo right) 
        {
            return Equals(left, right);
        }

        public static bool operator !=(SpoolFileInfo left, SpoolFileInfo right)
        {
            return !Equals(left, right);
        }

        public bool Equals(SpoolFileInfo other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other)) return true;

            // EncryptedFileTransferState is not compared, so two instances that differ only in
            // that state are equal.
            return FileID.Equals(other.FileID) && TransferType.Equals(other.TransferType) &&
                   Equals(SourceHash, other.SourceHash) && Equals(Path, other.Path) &&
                   Equals(SpoolStoragePath, other.SpoolStoragePath);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) 
                return false;

            if (ReferenceEquals(this, obj)) 
                return true;

            // An exact type check is used, and because the class is sealed it only rejects objects
            // of other types.
            if (obj.GetType() != GetType()) 
                return false;

            return Equals((SpoolFileInfo)obj);
        }

        public override int GetHashCode()
        {
            // Unchecked lets the multiply-by-397 steps wrap on overflow instead of throwing.
            unchecked
            {
                var hashCode = FileID.GetHashCode();
                hashCode = (hashCode * 397) ^ TransferType.GetHashCode();
                hashCode = (hashCode * 397) ^ (SourceHash != null ? SourceHash.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Path != null ? Path.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (SpoolStoragePath != null ? SpoolStoragePath.GetHashCode() : 0);
                return hashCode;
            }
        }

        public override string ToString()
        {
            return nameof(FileID) + ": " + FileID + ", " +
                   nameof(TransferType) + ": " + TransferType + ", " +
                   nameof(SourceHash) + ": " + SourceHash + ", " +
                   nameof(Path) + ": " + Path + ", " +
                   nameof(SpoolStoragePath) + ": " + SpoolStoragePath;
        }

        private static string GetSpoolFileName(Guid fileID, FileTransferType transferType)
        {
            // Text like ".Sync.Incomplete" + the transfer type + "_" + the upper-cased ID, for
            // example "..._1B4E28BA-2FA1-11D2-883F-0016D3CCA427.tmp".
            return string.Format(".Sync.Incomplete{0}_{1}.tmp", transferType, fileID.ToString().ToUpper());
        }

    }
}

/*
 * Records one transfer-history entry as a path mapping and transfer type that are fixed at
 * construction. The == and != operators, both Equals overloads and GetHashCode all compare those
 * two values, so equal entries also hash alike.
 */
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Items;
using Sync.Common.Contracts;


namespace Sync.Desktop.Core.Engine
{
    public class FileTransferHistoryItem
    {
        public FileTransferHistoryItem(PathMapping pathMapping, FileTransferType transferType)
        {
            Guard.NotNull(pathMapping, "pathMapping");

            PathMapping = pathMapping;
            TransferType = transferType;
        }

        public PathMapping PathMapping { get; private set; }
        public FileTransferType TransferType { get; private set; }


        #region Equality members

        /// <summary>
        /// Two null items compare equal; otherwise the virtual Equals decides.
        /// </summary>
        public static bool operator ==(FileTransferHistoryItem left, FileTransferHistoryItem right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(FileTransferHistoryItem left, FileTransferHistoryItem right)
        {
            return !Equals(left, right);
        }

        public bool Equals(FileTransferHistoryItem other)
        {
            // This uses the == operator, whose static object.Equals returns false against null
            // without calling back here.
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;

            return Equals(other.PathMapping, PathMapping) && Equals(other.TransferType, TransferType);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // An exact type match is required, so a derived-class instance never equals this one.
            if (obj.GetType() != typeof(FileTransferHistoryItem))
                return false;

            return Equals((FileTransferHistoryItem)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Operator precedence makes this (mapping hash * 397) ^ type hash; for example, a
                // mapping hash of 2 gives 794 before the XOR.
                return (PathMapping != null ? PathMapping.GetHashCode() : 0) * 397 ^ TransferType.GetHashCode();
            }
        }

        #endregion
    }
}

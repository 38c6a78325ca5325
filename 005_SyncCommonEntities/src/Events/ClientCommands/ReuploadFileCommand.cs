/*
 * Command asking a client to re-upload one server file at a given revision. The revision is
 * checked by RevisionedClientCommand and the path here. Equality and hashing chain from the
 * command type through the revision to the file path, and ToString comes from ClientCommand,
 * printing only the command type.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;

namespace Sync.Common.Entities.Events.ClientCommands
{
    public class ReuploadFileCommand : RevisionedClientCommand
    {
        public ReuploadFileCommand(ServerPath filePath, long revision) : base(revision)
        {
            // The revision has already been checked by the base constructor, which runs first; the
            // path is checked here.
            Guard.NotNull(filePath, "filePath");

            FilePath = filePath;
        }


        // Public properties.

        public override CommandType CommandType
        {
            get { return CommandType.ReuploadFile; }
        }

        public ServerPath FilePath
        {
            get; private set;
        }


        // Operators.

        public static bool operator ==(ReuploadFileCommand left, ReuploadFileCommand right)
        {
            return Object.Equals(left, right);
        }

        public static bool operator !=(ReuploadFileCommand left, ReuploadFileCommand right)
        {
            return !Object.Equals(left, right);
        }

        public override Boolean Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((ReuploadFileCommand)obj);
        }

        public override Int32 GetHashCode()
        {
            unchecked
            {
                // Built on the revisioned hash: for revision 3 the base gives 3, so the result is
                // 3 * 397 ^ pathHash = 1191 ^ pathHash.
                Int32 hashCode = base.GetHashCode();
                hashCode = (hashCode * 397) ^ (FilePath != null ? FilePath.GetHashCode() : 0);
                return hashCode;
            }
        }


        // Methods.

        protected bool Equals(ReuploadFileCommand other)
        {
            // The two-argument Equals is the static Object.Equals, which handles nulls and
            // compares the paths.
            return base.Equals(other) && Equals(FilePath, other.FilePath);
        }
    }
}

/*
 * Base for commands tied to a server revision: the constructor accepts only positive revisions,
 * and equality and hashing extend ClientCommand with that revision. Subclasses add their own
 * fields on top of both.
 */
using System;
using Sync.Common.Contracts;

namespace Sync.Common.Entities.Events.ClientCommands
{
    public abstract class RevisionedClientCommand : ClientCommand
    {
        protected RevisionedClientCommand(long revision)
        {
            // Zero and negative revisions fail the guard.
            Guard.Requires(revision > 0, "revision");

            Revision = revision;
        }

        // Public properties.

        /// <summary>
        /// Change event containing this caused / required command.
        /// </summary>
        public long Revision { get; private set; }


        // Operators.

        public static bool operator ==(RevisionedClientCommand left, RevisionedClientCommand right)
        {
            return Object.Equals(left, right);
        }

        public static bool operator !=(RevisionedClientCommand left, RevisionedClientCommand right)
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

            return Equals((RevisionedClientCommand)obj);
        }

        public override Int32 GetHashCode()
        {
            unchecked
            {
                // ClientCommand contributes 0, so the hash is Revision.GetHashCode(); long folds
                // its high and low halves together, giving 7 for a revision of 7.
                return (base.GetHashCode() * 397) ^ Revision.GetHashCode();
            }
        }

        
        // Methods.

        protected bool Equals(RevisionedClientCommand other)
        {
            // Compares the command type through ClientCommand first, then the revision number.
            return base.Equals(other) && Revision == other.Revision;
        }
    }
}

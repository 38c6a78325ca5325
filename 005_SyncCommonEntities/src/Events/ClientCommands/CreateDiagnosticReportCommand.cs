/*
 * Command asking a client to build a diagnostic report at a given verbosity, tied to a positive
 * revision through RevisionedClientCommand. Equality and hashing add Verbosity to the command type
 * and the revision. ToString comes from ClientCommand, so its text shows neither the verbosity nor
 * the revision.
 */
using System;

namespace Sync.Common.Entities.Events.ClientCommands
{
    public class CreateDiagnosticReportCommand : RevisionedClientCommand
    {
        public CreateDiagnosticReportCommand(string verbosity, long revision) : base(revision)
        {
            // Verbosity is stored as given with no check, and null and empty strings count as
            // different values for equality.
            Verbosity = verbosity;
        }


        // Public properties.

        public string Verbosity
        {
            get; private set;
        }

        public override CommandType CommandType
        {
            get { return CommandType.CreateDiagnosticReport; }
        }


        // Operators.

        public static bool operator ==(CreateDiagnosticReportCommand left, CreateDiagnosticReportCommand right)
        {
            return Object.Equals(left, right);
        }

        public static bool operator !=(CreateDiagnosticReportCommand left, CreateDiagnosticReportCommand right)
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

            return Equals((CreateDiagnosticReportCommand)obj);
        }

        public override Int32 GetHashCode()
        {
            unchecked
            {
                Int32 hashCode = base.GetHashCode();
                // A null verbosity contributes 0 after the 397 multiply.
                hashCode = (hashCode * 397) ^ (Verbosity != null ? Verbosity.GetHashCode() : 0);
                return hashCode;
            }
        }


        // Methods.

        protected bool Equals(CreateDiagnosticReportCommand other)
        {
            // Static string.Equals compares ordinally and case-sensitively, and treats two nulls
            // as equal.
            return base.Equals(other) && string.Equals(Verbosity, other.Verbosity);
        }
    }
}

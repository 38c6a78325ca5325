/*
 * Holds an immutable executable path and argument string for starting a process, with value
 * equality, so two instances naming the same file and arguments compare and hash alike. Both
 * constructors go through the two-argument one, so the Guard checks cover every instance, and the
 * operators, Equals and GetHashCode all rest on the same two string fields.
 */
using System;
using Sync.Common.Contracts;

namespace Sync.Desktop.Updater.Common
{
    public class ProcessStartParameters
    {
        public ProcessStartParameters(string filePath, string arguments)
        {
            Guard.NotNullOrEmpty(filePath, "filePath");
            Guard.NotNull(arguments, "arguments");
            FilePath = filePath;
            Arguments = arguments;
        }

        /// <summary>
        /// Passes an empty argument string, which satisfies the non-null check on arguments.
        /// </summary>
        public ProcessStartParameters(string filePath)
            : this(filePath, String.Empty)
        {
        }

        public string FilePath { get; private set; }
        public string Arguments { get; private set; }

        public static bool operator ==(ProcessStartParameters left, ProcessStartParameters right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ProcessStartParameters left, ProcessStartParameters right)
        {
            return !Equals(left, right);
        }

        #region Equality members

        public override string ToString()
        {
            return String.Format("FilePath: {0}, Arguments: {1}", FilePath, Arguments);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // The exact runtime type must match, so a subclass instance never equals a base
            // instance even when its fields are equal.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((ProcessStartParameters) obj);
        }

        public override int GetHashCode()
        {
            // Combines the two string hashes as (h1 * 397) ^ h2, so swapping path and arguments
            // usually gives a different hash.
            return ((FilePath != null ? FilePath.GetHashCode() : 0) * 397) ^ (Arguments != null ? Arguments.GetHashCode() : 0);
        }

        protected bool Equals(ProcessStartParameters other)
        {
            return string.Equals(FilePath, other.FilePath) && string.Equals(Arguments, other.Arguments);
        }

        #endregion
    }
}

/*
 * Base for commands sent to clients: each subclass names its CommandType, and equality starts by
 * requiring the same runtime type and the same CommandType. GetHashCode returns a constant 0, so
 * subclasses add their own fields on top of it and a command with no extra fields hashes to 0.
 * ToString prints only the command type.
 */
using System;

namespace Sync.Common.Entities.Events.ClientCommands
{
    public abstract class ClientCommand : IServerEvent
    {
        // Public properties.

        public abstract CommandType CommandType { get; }


        // Operators.

        public static bool operator ==(ClientCommand left, ClientCommand right)
        {
            return Object.Equals(left, right);
        }

        public static bool operator !=(ClientCommand left, ClientCommand right)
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

            return Equals((ClientCommand)obj);
        }

        public override Int32 GetHashCode()
        {
            // The base stores no fields, so a constant keeps equal commands hashing alike; every
            // subclass hash starts its fold from this 0.
            return 0;
        }

        public override string ToString()
        {
            return string.Format("CommandType: {0}", CommandType);
        }


        // Methods.

        protected bool Equals(ClientCommand other)
        {
            return other.CommandType == CommandType;
        }
    }
}

/*
 * Describes one other user editing the same file: a name, an editing state and an optional
 * first-edit time. Both constructors run the non-empty name guard, because the three-argument one
 * chains to the two-argument one before it sets the date.
 */
using System;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Application.Entities
{
    public class CoeditorInfo
    {
        public CoeditorInfo(string userName, CoeditorState state, DateTime? firstEditDate) : this(userName, state)
        {
            FirstEditDate = firstEditDate;
        }

        public CoeditorInfo(string userName, CoeditorState state)
        {
            Guard.NotNullOrEmpty(userName, "userName");

            UserName = userName;
            State = state;
        }

        public string UserName
        {
            get; 
            private set;
        }

        public CoeditorState State
        {
            get; 
            private set;
        }

        public DateTime? FirstEditDate
        {
            get;
            private set;
        }

        public static bool operator ==(CoeditorInfo left, CoeditorInfo right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(CoeditorInfo left, CoeditorInfo right)
        {
            return !Equals(left, right);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (this == obj)
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }
            
            return Equals((CoeditorInfo)obj);
        }

        /// <summary>
        /// Uses the same two fields as Equals. UserName is never null here because the constructor
        /// rejects null and empty names.
        /// </summary>
        public override int GetHashCode()
        {
            return UserName.GetHashCode() * 397 ^ (int)State;
        }

        /// <summary>
        /// Identity is the name, compared ordinally and case-sensitively, plus State. FirstEditDate
        /// is left out, so two records that differ only in that date are equal.
        /// </summary>
        protected bool Equals(CoeditorInfo other)
        {
            return string.Equals(UserName, other.UserName) && State == other.State;
        }
    }
}

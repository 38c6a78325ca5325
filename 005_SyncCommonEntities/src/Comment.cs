/*
 * Holds one comment on a file: its identifier, its text, its author's identity and display name,
 * when it was created, the file version it refers to, and an optional parent comment identifier.
 * Values are set only in the constructor, which checks every reference value except the parent
 * identifier. Equality compares all seven values and the hash code folds the same seven in the
 * same order. The == and != operators go through Equals(object), so they accept nulls. ToString
 * writes every value, including the full text, on one line.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.Identities;

namespace Sync.Common.Entities
{
    /// <summary>
    /// Represents a read-only comment.
    /// </summary>
    public class Comment
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Comment"/> class.
        /// </summary>
        /// <param name="id">The unique identifier of a comment.</param>
        /// <param name="text">The text of a comment.</param>
        /// <param name="authorIdentity">The author identity.</param>
        /// <param name="authorDisplayName">The display name of an author of a comment.</param>
        /// <param name="creationDate">The date of creation.</param>
        /// <param name="fileVersionNumber">The version number of a file at the moment of creation of a comment.</param>
        /// <param name="parentID">An Identifier referring to the id of the parent comment</param>
        public Comment(string id, string text, GuidIdentity authorIdentity, string authorDisplayName, DateTime creationDate, int fileVersionNumber, string parentID)
        {
            // Only the identifier goes through NotNullOrEmpty. Text, author identity and author
            // display name use NotNull.
            Guard.NotNullOrEmpty(id, nameof(id));
            Guard.NotNull(text, nameof(text));
            Guard.NotNull(authorIdentity, nameof(authorIdentity));
            Guard.NotNull(authorDisplayName, nameof(authorDisplayName));
            ID = id;
            Text = text;
            AuthorIdentity = authorIdentity;
            AuthorDisplayName = authorDisplayName;
            // Creation date and file version number are value types and are stored unchecked, so
            // any DateTime and any int, including zero or negative, is accepted.
            CreationDate = creationDate;
            FileVersionNumber = fileVersionNumber;
            // ParentID has no check and may be null or empty. Equality, hashing and ToString all
            // tolerate a null value.
            ParentID = parentID;
        }

        /// <summary>
        /// Gets the unique identifier of a comment.
        /// </summary>
        public string ID { get; private set; }

        /// <summary>
        /// Gets the text of a comment.
        /// </summary>
        public string Text { get; private set; }

        /// <summary>
        /// Gets the author's identity.
        /// </summary>
        public GuidIdentity AuthorIdentity { get; private set; }

        /// <summary>
        /// Gets the display name of an author of the comment.
        /// </summary>
        public string AuthorDisplayName { get; private set; }

        /// <summary>
        /// Gets the creation date.
        /// </summary>
        public DateTime CreationDate { get; private set; }

        /// <summary>
        /// Gets the version number of a file at the moment of creation of a comment.
        /// </summary>
        public int FileVersionNumber { get; private set; }

        /// <summary>
        /// Gets an Identifier referring to the id of the parent comment.
        /// </summary>
        public string ParentID { get; private set; }

        #region Comparison

        /// <summary>
        /// Compares comment with other to check the value equality.
        /// </summary>
        /// <param name="left">The first <see cref="Comment"/> instance.</param>
        /// <param name="right">The second <see cref="Comment"/> instance.</param>
        /// <returns><c>true</c> if value of <paramref name="left"/> is the same as the value of <paramref name="right"/>; otherwise, <c>false</c>.</returns>
        public static bool operator ==(Comment left, Comment right)
        {
            // object.Equals settles the null cases before calling the Equals(object) override, so
            // == never throws on a null operand.
            return Equals(left, right);
        }

        /// <summary>
        /// Compares comment with other to check the value inequality.
        /// </summary>
        /// <param name="left">The first <see cref="Comment"/> instance.</param>
        /// <param name="right">The second <see cref="Comment"/> instance.</param>
        /// <returns><c>true</c> if value of <paramref name="left"/> is different from the value of <paramref name="right"/>; otherwise, <c>false</c>.</returns>
        public static bool operator !=(Comment left, Comment right)
        {
            return !Equals(left, right);
        }
        #endregion

        #region Object overrides

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="System.Object" /> is equal to this
        /// instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // An exact type match is required, so a derived comment never equals a base Comment
            // with the same values.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((Comment)obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // Starts from the identifier hash and folds in each later value as hash * 397 ^
                // valueHash, in the same order as Equals. The file version is mixed in as its own
                // int value; for example, a running hash of 0 with version 3 gives 0 * 397 ^ 3 =
                // 3.
                var hash = ID != null ? ID.GetHashCode() : 0;
                hash = hash * 397 ^ (Text != null ? Text.GetHashCode() : 0);
                hash = hash * 397 ^ (AuthorIdentity != null ? AuthorIdentity.GetHashCode() : 0);
                hash = hash * 397 ^ (AuthorDisplayName != null ? AuthorDisplayName.GetHashCode() : 0);
                hash = hash * 397 ^ CreationDate.GetHashCode();
                hash = hash * 397 ^ FileVersionNumber;
                return hash * 397 ^ (ParentID != null ? ParentID.GetHashCode() : 0);
            }
        }

        /// <summary>
        /// Formats the Comment as a string for logging purposes.
        /// </summary>
        public override string ToString()
        {
            // The text and both author values are written out whole, so a long or multi-line
            // comment shows up that way in the log line.
            return $"ID: {ID}, Text: {Text}, AuthorIdentity: {AuthorIdentity}, AuthorDisplayName: {AuthorDisplayName}, CreationDate: {CreationDate}, FileVersionNumber: {FileVersionNumber}, ParentID: {ParentID}";
        }

        /// <summary>
        /// Indicates whether the current <see cref="Comment"/> instance is equal to another <see cref="Comment"/> instance.
        /// </summary>
        /// <param name="other">An <see cref="Comment"/> instance to compare with this instance.</param>
        /// <returns><c>true</c> if the current instance is equal to the <paramref name="other"/> parameter; otherwise, <c>false</c>.</returns>
        protected bool Equals(Comment other)
        {
            // The author identity uses the static object.Equals, which defers to the identity's
            // own Equals when both are set. DateTime equality compares ticks only, so two dates
            // with the same ticks but different Kind count as equal. The caller must pass a
            // non-null other.
            return string.Equals(ID, other.ID) &&
                   string.Equals(Text, other.Text) &&
                   Equals(AuthorIdentity, other.AuthorIdentity) &&
                   string.Equals(AuthorDisplayName, other.AuthorDisplayName) &&
                   CreationDate.Equals(other.CreationDate) &&
                   FileVersionNumber == other.FileVersionNumber &&
                   string.Equals(ParentID, other.ParentID);
        }
        #endregion
    }
}

/*
 * Serves as the base for file and folder metadata: it holds the creation date, optional alternate
 * name and tag list that both kinds share, and gives them value equality. Subclasses report their
 * entry type and extend Equals and GetHashCode with their own fields. The == and != operators
 * route through the virtual Equals, so derived comparisons apply to them too.
 */
using System;
using System.Linq;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Items
{
    /// <summary>Immutable metadata of a file system entry version.</summary>
    public abstract class FileSystemEntryMetadata : IEquatable<FileSystemEntryMetadata>
    {
        protected FileSystemEntryMetadata(DateTime creationTimestamp, string alternateName, string[] tags)
        {
            CreationDate = creationTimestamp;
            AlternateName = alternateName;
            // A null tag list becomes an empty array, so HasTag and Equals never meet a null Tags.
            Tags = tags ?? new string[0];
        }

        public abstract FileSystemEntryType Type { get; }

        public DateTime CreationDate { get; private set; }

        public string AlternateName { get; private set; }

        public string[] Tags { get; private set; }

        public bool HasTag(string tagName)
        {
            // Matches through the default string comparer, which is ordinal and case-sensitive.
            return Tags.Contains(tagName);
        }

        public static bool operator ==(FileSystemEntryMetadata left, FileSystemEntryMetadata right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(FileSystemEntryMetadata left, FileSystemEntryMetadata right)
        {
            return !Equals(left, right);
        }

        public virtual bool Equals(FileSystemEntryMetadata other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            // Tags are compared after sorting, so order is ignored but duplicates count: [a, b]
            // equals [b, a] but not [a, a, b].
            return other.GetType() == GetType()
                && CreationDate == other.CreationDate
                && AlternateName == other.AlternateName
                && Tags.OrderBy(t => t).SequenceEqual(other.Tags.OrderBy(t => t));
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as FileSystemEntryMetadata);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Tags stay out of the hash, so the order-insensitive tag comparison cannot give
                // equal objects different hashes.
                return (CreationDate.GetHashCode() * 397) ^ (AlternateName?.GetHashCode() ?? 0);
            }
        }

        public override string ToString()
        {
            return string.Format("CreationDate: {0:O}, AlternateName: {1}, Tags: [{2}]", CreationDate, AlternateName, string.Join(", ", Tags));
        }
    }
}

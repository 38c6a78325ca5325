/*
 * Holds one version of an item as a state, typed metadata and an optional revision. The
 * IItemVersionDto interface exposes the metadata untyped, so callers can handle file and folder
 * versions alike. Equality requires the same runtime type, state, metadata and revision, and both
 * operators route through it.
 */
using System.Collections.Generic;

namespace Sync.Desktop.Core.Items.Dto
{
    /// <summary>Base class for item versions' DTO classes.</summary>
    public abstract class ItemVersionDto<TMetadata> : IItemVersionDto where TMetadata : FileSystemEntryMetadata
    {
        public ItemVersionState State { get; set; }

        public TMetadata Metadata { get; set; }

        public long? Revision { get; set; }

        FileSystemEntryMetadata IItemVersionDto.Metadata
        {
            get { return Metadata; }
            // The cast throws InvalidCastException when given metadata of another kind, such as
            // folder metadata set on a file version; null passes through.
            set { Metadata = (TMetadata)value; }
        }

        public override bool Equals(object obj)
        {
            var other = obj as ItemVersionDto<TMetadata>;
            // Comparing GetType keeps two different subclasses with the same TMetadata from
            // comparing equal.
            return other != null && other.GetType() == GetType() && State == other.State
                && EqualityComparer<TMetadata>.Default.Equals(Metadata, other.Metadata) && Revision == other.Revision;
        }

        public static bool operator ==(ItemVersionDto<TMetadata> left, ItemVersionDto<TMetadata> right)
        {
            // Static object.Equals handles a null on either side before calling the override, so
            // two nulls compare equal.
            return Equals(left, right);
        }

        public static bool operator !=(ItemVersionDto<TMetadata> left, ItemVersionDto<TMetadata> right)
        {
            return !Equals(left, right);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets State * 397 wrap instead of throwing in a checked build; a null
                // Metadata contributes 0.
                return ((int)State * 397) ^ (Metadata?.GetHashCode() ?? 0) ^ Revision.GetHashCode();
            }
        }

        public override string ToString()
        {
            return string.Format("State: {0}, Revision: {1}, Metadata: {2}", State, Revision, Metadata);
        }
    }
}

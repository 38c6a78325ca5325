/*
 * Holds one side of an item, server or local, as an existence state, metadata and a revision. A
 * dirty flag is set whenever the state or metadata actually changes and stays set until
 * ResetDirty, so callers can tell what needs saving. Leaving the Exists state replaces the
 * metadata with the subclass default, so a missing or unmapped version does not keep stale
 * metadata. LoadFromDto and CopyToDto copy these three values to and from a DTO.
 */
using System;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Items.Dto;

namespace Sync.Desktop.Core.Items.Impl.Entities
{
    internal abstract class ItemVersion<TMetadata> : IInternalItemVersion<TMetadata>
        where TMetadata : FileSystemEntryMetadata
    {
        private ItemVersionState state;
        private TMetadata metadata;

        protected ItemVersion(ItemVersionType type, TMetadata defaultMetadata)
        {
            Guard.NotNull(defaultMetadata, "defaultMetadata");
            Type = type;
            // The field starts null and defaultMetadata is non-null, so the setter marks a new
            // version dirty from the start.
            this.Metadata = defaultMetadata;
        }

        public ItemVersionType Type { get; private set; }
        public ItemVersionState State
        {
            get { return state; }
            private set
            {
                // Setting the same state again changes nothing and leaves the dirty flag as it
                // was.
                if (value == state) return;
                this.MarkDirty();
                state = value;

                // Moving to DoesNotExist or NotMapped swaps in the default metadata through the
                // setter, which can mark the version dirty a second time.
                if (state != ItemVersionState.Exists)
                {
                    this.Metadata = this.GetDefaultMetadata();
                }
            }
        }

        protected abstract TMetadata GetDefaultMetadata();

        public TMetadata Metadata
        {
            get
            {
                return metadata;
            }
            private set
            {
                // A value equal to the current one by == leaves the dirty flag unchanged.
                if (value == metadata) return;
                this.MarkDirty();
                metadata = value;
            }
        }
        public bool IsMapped { get { return State != ItemVersionState.NotMapped; } }
        /// <summary>
        /// SetRevision updates this value without marking the version dirty.
        /// </summary>
        public long? Revision { get; private set; }
        public bool IsDirty { get; private set; }

        FileSystemEntryMetadata IItemVersion.Metadata
        {
            get { return Metadata; }
        }

        public void SetRevision(long revision)
        {
            Revision = revision;
        }

        public void SetMetadata(TMetadata newMetadata)
        {
            Guard.NotNull(newMetadata, "newMetadata");
            // Marks the version as existing and then stores the new metadata; either step can set
            // the dirty flag.
            this.State = ItemVersionState.Exists;
            this.Metadata = newMetadata;
        }

        public void MarkAsNonexistent()
        {
            this.State = ItemVersionState.DoesNotExist;
        }

        public void MarkAsNotMapped()
        {
            this.State = ItemVersionState.NotMapped;
        }

        public void MarkAsExistent()
        {
            this.State = ItemVersionState.Exists;
        }

        public void ResetDirty()
        {
            this.IsDirty = false;
        }

        public override string ToString()
        {
            return string.Format("State: {0}, Type: {1}, Metadata: {2}", state, Type, Metadata);
        }

        protected virtual bool IsMetadataDifferent(TMetadata otherMetadata)
        {
            return Metadata != otherMetadata;
        }

        protected void MarkDirty()
        {
            this.IsDirty = true;
        }

        protected void LoadFromDto(ItemVersionDto<TMetadata> source)
        {
            // The state field is written directly, which skips the default-metadata reset and the
            // dirty mark, while Metadata goes through its setter and may still mark the version
            // dirty.
            state = source.State;
            this.Metadata = source.Metadata;
            Revision = source.Revision;
        }

        protected void CopyToDto(ItemVersionDto<TMetadata> target)
        {
            target.State = this.State;
            target.Metadata = this.Metadata;
            target.Revision = this.Revision;
        }
    }
}

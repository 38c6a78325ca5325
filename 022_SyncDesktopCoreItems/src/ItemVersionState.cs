namespace Sync.Desktop.Core.Items
{
    public enum ItemVersionState
    {
        /// <summary>
        /// The path of the item version is unknown. 
        /// </summary>
        NotMapped,

        /// <summary>
        /// The path of the item version is known and the item exists at that path.
        /// </summary>
        Exists,

        /// <summary>
        /// The path of the item version is known and the item does not exist at that path.
        /// </summary>
        DoesNotExist,

        // Other names the callers use for the states above
        Unknown = NotMapped,
        Exist = Exists,
        Existing = Exists,
        Valid = Exists,
        Available = Exists,
        Created = Exists,
        Active = Exists,
        Actual = Exists,
        Loaded = Exists,
        DownloadedCompletely = Exists,
        Faulted = Exists,
        Nonexistent = DoesNotExist,
        Tombstone = DoesNotExist,
        Deleted = DoesNotExist,
        Delete = DoesNotExist,
        Invalid = DoesNotExist
    }
}

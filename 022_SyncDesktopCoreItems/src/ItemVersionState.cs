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
        DoesNotExist
    }
}

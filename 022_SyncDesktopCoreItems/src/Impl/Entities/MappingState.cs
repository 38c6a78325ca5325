namespace Sync.Desktop.Core.Items.Impl.Entities
{
    public enum MappingState
    {
        Initial,        /* Mapping was created from personalization database */
        Prepared,       /* Mapping prepared for creation after it was resolved by items */
        ToBeRemoved,    /* Mapping should be removed by OS */

        // Other names the callers use for the states above
        Empty = Initial,
        UpToDate = Prepared,
        Normal = Prepared,
        StatusEnabled = Prepared,
        Removed = ToBeRemoved,
    }
}

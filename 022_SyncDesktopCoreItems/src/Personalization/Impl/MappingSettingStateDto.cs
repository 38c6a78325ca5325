namespace Sync.Desktop.Core.Items.Personalization.Impl
{
    public enum MappingSettingStateDto
    {
        Initial,        /* Mapping was created from personalization database */
        Prepared,       /* Mapping prepared for creation after it was resolved by items */
        ToBeRemoved,    /* Mapping should be removed by OS */
    }
}

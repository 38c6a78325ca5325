namespace Sync.Desktop.Core.Application
{
    public enum ItemCommand
    {
        View,
        BrowseFolder,
        SendLink,
        ShareInternally,
        ShowVersions,
        ShowComments
    }
}

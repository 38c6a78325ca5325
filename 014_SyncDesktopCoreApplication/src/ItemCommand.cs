/*
 * Item actions, numbered 0 to 5, that IWebCommandManager turns into URLs.
 */
namespace Sync.Desktop.Core.Application
{
    public enum ItemCommand
    {
        BrowseFolder,
        SendLink,
        ShareInternally,
        ShowVersions,
        ShowComments,
        View
    }
}

/*
 * Actions offered for an item page.
 */
namespace Sync.Desktop.Core.Application.Entities.Shell
{
    public enum ItemPageAction
    {
        BrowseFolder,
        ShareInternally,
        ShareExternally,
        ShowVersions,
        ShowComments,
        /// <summary>
        /// Explicit 5 equals the implicit value after ShowComments at 4.
        /// </summary>
        Open = 5
    }
}

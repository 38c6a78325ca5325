/*
 * Three editor file states, Reading, Editing and Closed, valued zero to two.
 */
namespace Sync.Desktop.Core.Application.Entities
{
    public enum EditorFileState
    {
        Reading,
        Editing,
        Closed
    }
}

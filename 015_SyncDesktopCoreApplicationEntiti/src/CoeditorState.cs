/*
 * Names three coeditor states, Reading, Editing and Viewing, valued zero through two.
 */
namespace Sync.Desktop.Core.Application.Entities
{
    public enum CoeditorState
    {
        Reading,
        Editing,
        Viewing
    }
}

namespace Sync.Desktop.Core.Storage.Impl
{
    internal enum EditorClientFileStatus
    {
        Reading,

        Editing,

        Closed,

        // Other name the callers use
        OpenedWithChanges = Editing
    }
}

namespace Sync.Desktop.Core.Storage.Impl
{
    internal enum EditorClientFileStatus
    {
        Reading,

        Editing,

        Closed
    }
}

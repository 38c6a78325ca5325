/*
 * Flags for versions protected from deletion; Both is Local | Server, value 3.
 */
namespace Sync.Desktop.Core.Items.Impl.Entities
{
    using System;

    [Flags]
    public enum VersionProtectedFromDeletion : byte
    {
        None = 0,
        Local = 1,
        Server = 2,
        Both = Server | Local
    }
}

/*
 * Numbers the levels Read 0, Write 1, Preview 2, WriteOnly 3; in ExplicitPermissionLevel Preview
 * is 1 and Write 2, so converting between them by number swaps those two.
 */
namespace Sync.Common.Entities.Policies.Rules
{
  public enum WeblinkLevel
  {
    Read,
    Write,
    Preview,
    WriteOnly,

    // Other names callers give the same four levels.
    Anyone = Read,
    AnyoneAuth = Write,
    LinkOnly = Preview,
    UploadOnly = WriteOnly,
    Viewer = Read,
    Editor = Write,
    None = Preview,
    Collaborator = WriteOnly,
    DownloadView = Read,
    UploadDownloadView = Write,
    View = Preview,
    UploadView = WriteOnly
  }
}

using Sync.Common.Entities.Permissions;

namespace Sync.Common.Entities.ExplicitPermissions
{
  /// <summary>
  /// Defines the order of precedence between permissions:  
  /// Read &lt; Preview &lt; Write &lt; WriteOnly &lt; FullControl &lt; Owner.
  /// </summary>
  public enum ExplicitPermissionLevel
  {
    Read,
    Preview,
    Write,
    WriteOnly,
    FullControl,
    Owner,

    // The weblink levels' names for the same permissions.
    Download = Read,
    View = Preview,
    UploadDownload = Write,
    Upload = WriteOnly
  }
}

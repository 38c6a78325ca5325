/*
 * Supplies the drives, as DriveInfo objects, that callers enumerate.
 */
using System.Collections.Generic;
using System.IO;

namespace Sync.Common.Entities.FileSystem
{
  public interface IVolumeListProvider
  {
    IEnumerable<DriveInfo> GetVolumes();
  }
}

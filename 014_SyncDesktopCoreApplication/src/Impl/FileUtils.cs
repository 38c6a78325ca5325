/*
 * Guards destructive file operations: EnsureNonRootPath parses a string into a LocalPath and
 * throws InvalidOperationException when that path is a root.
 */
using System;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Application.Impl
{
    public static class FileUtils
    {
        public static void EnsureNonRootPath(string path)
        {
            var localPath = LocalPath.Create(path);
            if(localPath.IsRoot)
            {
                throw new InvalidOperationException("Local path should not be root. Path: " + localPath);
            }
        }
    }
}

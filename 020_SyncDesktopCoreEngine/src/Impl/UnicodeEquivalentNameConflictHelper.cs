/*
 * Builds the replacement name for an entry whose name clashes with another that differs only in
 * Unicode encoding. The name is normalized to composed form (NFC), and " (Unicode conflict)" is
 * inserted before the extension for files or added at the end for folders.
 */
using System;
using System.IO;
using System.Text;
using NLog;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils.Extensions;
using Path = System.IO.Path;

namespace Sync.Desktop.Core.Engine.Impl
{
    /// <summary>
    /// If it finds two entries with name that linguistically equal 
    /// but encoded differently (with different Unicodes) the second one was renamed.
    /// </summary>
    internal static class UnicodeEquivalentNameConflictHelper
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private static readonly string UnicodeEquivalentNameConflictingCopyPostfix = "(Unicode conflict)";

        public static string GenerateConflictingCopyName(FileSystemEntryType fileSystemEntryType, string fileSystemEntryName)
        {
            string normalizedName;

            // If normalization fails, a warning is logged and the raw name is used, so a name is
            // still returned.
            if (!fileSystemEntryName.TryNormalize(NormalizationForm.FormC, out normalizedName))
            {
                Logger.Warn("Can't normalize '{0}'. Use it as is.", fileSystemEntryName);
                normalizedName = fileSystemEntryName;
            }

            switch (fileSystemEntryType)
            {
                case FileSystemEntryType.File:
                    // Only the last extension is split off: "a.tar.gz" becomes "a.tar (Unicode
                    // conflict).gz", and "notes" becomes "notes (Unicode conflict)".
                    return Path.GetFileNameWithoutExtension(normalizedName) + " " +
                           UnicodeEquivalentNameConflictingCopyPostfix +
                           Path.GetExtension(normalizedName);
                case FileSystemEntryType.Folder:
                    return normalizedName + " " + UnicodeEquivalentNameConflictingCopyPostfix;
                default:
                    throw new ArgumentOutOfRangeException("fileSystemEntryType", fileSystemEntryType, null);
            }
        }
    }
}

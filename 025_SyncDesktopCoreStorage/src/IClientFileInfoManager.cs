using System.Collections.Generic;

using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Application.Entities;

namespace Sync.Desktop.Core.Storage
{
    public interface IClientFileInfoManager
    {
        /// <summary>
        /// Updates <see cref="EditorFileState"/>s. Either updates existing entrties or creates new ones.
        /// </summary>
        /// <param name="infos">Multiple <see cref="EditorFileStateInfo"/> objects to update.</param>
        void UpdateEditorFileStates(List<EditorFileStateInfo> infos);

        /// <summary>
        /// Gets all coeditors of the file.
        /// </summary>
        /// <param name="localPath">The local path.</param>
        /// <returns>
        /// The <see cref="IEnumerable{CoeditorInfo}"/>.
        /// </returns>
        IEnumerable<CoeditorInfo> GetFileCoeditors(LocalPath localPath);

        /// <summary>
        /// Gets a value indicating whether this instance is master coeditor for file.
        /// </summary>
        /// <param name="localPath">The local path.</param>
        /// <returns>
        ///   <c>true</c> if this instance is master coeditor for file; otherwise, <c>false</c>.
        /// </returns>
        bool IsMasterCoeditorForFile(LocalPath localPath);
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Items.StateMachine;

namespace Sync.Desktop.Core.Storage.Impl
{
    /// <summary>
    /// Information related to the list of files present in local sync folder.
    /// </summary>
    internal class ClientFileStateInfo
    {
        /// <param name="itemServerPath">Server path of file</param>
        public ClientFileStateInfo(ServerPath itemServerPath)
        {
            Guard.NotNull(itemServerPath, "itemServerPath");

            this.Coeditors = new Dictionary<Identity, Dictionary<Guid, CoeditorInfo>>();
            this.ItemServerPath = itemServerPath;
            this.EditorFileState = new EditorClientFileState(null, default(TimeSpan));
            this.ItemManagerFileState = new ItemManagerClientFileState();
        }

        /// <summary>
        /// Gets or sets first edit date.
        /// </summary>
        /// <value>First edit date.</value>
        public DateTime? FirstEditDate { get; set; }

        /// <summary>
        /// Gets or sets editor sent info state.
        /// </summary>
        /// <value>Editor sent state.</value>
        public EditorClientFileState EditorFileState { get; set; }

        /// <summary>
        /// Gets or sets item manager sent info state.
        /// </summary>
        /// <value>Item manager sent state.</value>
        public ItemManagerClientFileState ItemManagerFileState { get; set; }

        /// <summary>
        /// Gets or sets close request from editor app time with app uptime.
        /// </summary>
        /// <value>Close Request From Editor App Time.</value>
        public TimeSpan? CloseRequestFromEditorAppTime { get; set; }

        /// <summary>
        /// Gets server path of file.
        /// </summary>
        /// <value>Server path of file.</value>
        public ServerPath ItemServerPath { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:Sync.Desktop.Core.Storage.Impl.ClientFileStateInfo"/> was possibly saved.
        /// </summary>
        public bool WasPossiblySaved { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:Sync.Desktop.Core.Storage.Impl.ClientFileStateInfo"/> state has been sent to coeditors.
        /// </summary>
        public bool StateWasSentToCoeditors { get; set; }

        public Dictionary<Identity, Dictionary<Guid, CoeditorInfo>> Coeditors { get; private set; }
    }

    internal class EditorClientFileState
    {
        public EditorClientFileState(EditorClientFileStatus? state, TimeSpan time)
        {
            Time = time;
            State = state;
        }

        public EditorClientFileStatus? State { get; private set; }
        public TimeSpan Time { get; private set; }
    }

    internal static class FileStatusExtensions
    {
        public static ClientFileStatus? ToClientFileStatus(this EditorClientFileStatus? editorClientFileStatus)
        {
            if (editorClientFileStatus.HasValue)
            {
                return editorClientFileStatus.Value.ToClientFileStatus();
            }

            return null;
        }

        /// <summary>
        /// Converts this EditorClientFileStatus to ClientFileStatus.
        /// </summary>
        /// <param name="editorClientFileStatus">EditorClientFileStatus.</param>
        /// <returns>ClientFileStatus.</returns>
        public static ClientFileStatus ToClientFileStatus(this EditorClientFileStatus editorClientFileStatus)
        {
            switch (editorClientFileStatus)
            {
                case EditorClientFileStatus.Reading:
                    return ClientFileStatus.Reading;
                case EditorClientFileStatus.Closed:
                    return ClientFileStatus.Closed;
                case EditorClientFileStatus.Editing:
                    return ClientFileStatus.Editing;
                default:
                    throw new ArgumentException("Unsupported EditorClientFileStatus");
            }
        }
    }
}

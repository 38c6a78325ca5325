/*
 * Links a local folder to a server folder inside a file space, with a changeable state and an
 * optional effective server path. The Mark methods change the state, and ConvertToDto copies all
 * five values into a MappingDto.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Impl.Entities;

namespace Sync.Desktop.Core.Items
{
    /// <summary>A server folder mapped to a local folder.</summary>
    public class Mapping
    {
        public Mapping(LocalPath localPath, ServerPath serverPath, ServerPath fileSpacePath, MappingState mappingState)
        {
            Guard.NotNull(localPath, "localPath");
            Guard.NotNull(serverPath, "serverPath");
            // The three paths are required; EffectiveServerPath may stay null and is set after
            // construction.
            Guard.NotNull(fileSpacePath, "fileSpacePath");

            LocalPath = localPath;
            ServerPath = serverPath;
            FileSpacePath = fileSpacePath;
            MappingState = mappingState;
        }

        public LocalPath LocalPath { get; private set; }

        public ServerPath ServerPath { get; private set; }

        public ServerPath FileSpacePath { get; private set; }

        public ServerPath EffectiveServerPath { get; set; }

        public MappingState MappingState { get; private set; }

        /// <summary>
        /// The Mark methods do not check the current state, so any state can follow any other.
        /// </summary>
        public void MarkAsPrepared()
        {
            MappingState = MappingState.Prepared;
        }

        public void MarkAsInitial()
        {
            MappingState = MappingState.Initial;
        }

        public void MarkForRemoval()
        {
            MappingState = MappingState.ToBeRemoved;
        }

        public MappingDto ConvertToDto()
        {
            // Values are copied as they are, so the DTO's EffectiveServerPath is null if it was
            // never set.
            return new MappingDto
            {
                LocalPath = LocalPath,
                ServerPath = ServerPath,
                FileSpacePath = FileSpacePath,
                EffectiveServerPath = EffectiveServerPath,
                MappingState = MappingState
            };
        }

        public override string ToString()
        {
            // EffectiveServerPath prints as empty quotes while it is null.
            return string.Format("LocalPath: '{0}', ServerPath: '{1}', FileSpacePath: '{2}', EffectiveServerPath: '{3}', MappingState: {4}",
                LocalPath, ServerPath, FileSpacePath, EffectiveServerPath, MappingState);
        }
    }
}

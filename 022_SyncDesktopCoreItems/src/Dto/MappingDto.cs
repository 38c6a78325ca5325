/*
 * Carries a mapping's local path, server path, file space path, effective server path and state
 * out of the item manager, with no behaviour beyond a ToString that leaves out
 * EffectiveServerPath.
 */
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Items.Impl.Entities;

namespace Sync.Desktop.Core.Items.Dto
{
    /// <summary>Represents <see cref="Mapping"/>'s DTO class.</summary>
    public class MappingDto
    {
        public LocalPath LocalPath { get; set; }

        public ServerPath ServerPath { get; set; }

        public ServerPath FileSpacePath { get; set; }

        public ServerPath EffectiveServerPath { get; set; }

        public MappingState MappingState { get; set; }

        public override string ToString()
        {
            return string.Format("LocalPath: '{0}', ServerPath: '{1}', FileSpacePath: '{2}', MappingState: {3}", LocalPath, ServerPath, FileSpacePath, MappingState);
        }
    }
}

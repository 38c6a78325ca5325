/*
 * Reports that a mapping was removed, carrying the removed mapping's DTO; a null mapping is
 * rejected.
 */
#region Usings

using Sync.Common.Contracts;
using Sync.Desktop.Core.Items.Dto;

#endregion

namespace Sync.Desktop.Core.Items.Events
{
    public class MappingRemovedEventArgs : ItemManagerEventArgs
    {
        #region Constructors

        public MappingRemovedEventArgs(MappingDto mapping)
        {
            Guard.NotNull(mapping, "mapping");

            this.Mapping = mapping;
        }

        #endregion

        #region Properties

        public MappingDto Mapping { get; private set; }

        #endregion
    }
}

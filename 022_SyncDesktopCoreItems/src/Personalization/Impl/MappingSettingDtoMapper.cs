/*
 * Converts mapping settings between the entity form, with typed paths and state, and the
 * string-based DTO form. ToDto turns each path into its string and maps the state through the enum
 * ToDto below. ToEntity rebuilds the paths with LocalPath.Create and ServerPath constructors and
 * maps the state back. The two enum switches pair the same three states, Initial, Prepared and
 * ToBeRemoved, one to one.
 */
using System;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Items.Impl.Entities;

namespace Sync.Desktop.Core.Items.Personalization.Impl
{
    public static class MappingSettingDtoMapper
    {
        public static MappingSettingDto ToDto(this MappingSetting source)
        {
            return new MappingSettingDto
            {
                LocalPath = source.LocalPath.ToString(),
                ServerPath = source.ServerPath.ToString(),
                FileSpacePath = source.FileSpacePath.ToString(),
                MappingState = source.MappingState.ToDto()
            };
        }

        /// <summary>
        /// FileSpacePath is rebuilt as a ServerPath as well, matching the type the entity
        /// constructor takes for it.
        /// </summary>
        public static MappingSetting ToEntity(this MappingSettingDto source)
        {
            return new MappingSetting(
                LocalPath.Create(source.LocalPath),
                new ServerPath(source.ServerPath),
                new ServerPath(source.FileSpacePath),
                source.MappingState.ToEntity());
        }

        public static MappingState ToEntity(this MappingSettingStateDto source)
        {
            switch (source)
            {
                case MappingSettingStateDto.Initial:
                    return MappingState.Initial;
                case MappingSettingStateDto.Prepared:
                    return MappingState.Prepared;
                case MappingSettingStateDto.ToBeRemoved:
                    return MappingState.ToBeRemoved;
                // Any value outside the three named states, such as an integer cast to the enum,
                // throws ArgumentOutOfRangeException instead of falling back to a default.
                default:
                    throw new ArgumentOutOfRangeException(nameof(source), source, null);
            }
        }

        public static MappingSettingStateDto ToDto(this MappingState source)
        {
            switch (source)
            {
                case MappingState.Initial:
                    return MappingSettingStateDto.Initial;
                case MappingState.Prepared:
                    return MappingSettingStateDto.Prepared;
                case MappingState.ToBeRemoved:
                    return MappingSettingStateDto.ToBeRemoved;
                // Same rule as the reverse mapping: a state with no named case throws rather than
                // being mapped to some default.
                default:
                    throw new ArgumentOutOfRangeException(nameof(source), source, null);
            }
        }
    }
}

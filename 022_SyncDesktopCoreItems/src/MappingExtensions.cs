using System.Collections.Generic;
using System.Linq;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Items.Dto;

namespace Sync.Desktop.Core.Items
{
    internal static class MappingExtensions
    {
        /// <summary>
        /// Converts a mapping object to a MappingDto
        /// </summary>
        /// <param name="mapping">Mapping object</param>
        /// <returns><see cref="MappingDto"/> on success null if mapping parameter is null</returns>
        public static MappingDto ToMappingDto(this Mapping mapping)
        {
            return mapping==null ? null : mapping.ConvertToDto();
        }

        /// <summary>
        /// Convert a collection of mapping objects to an array of MappingDtos
        /// </summary>
        /// <param name="mappings">Mapping object collection</param>
        /// <returns><see cref="MappingDto"/> array</returns>
        public static MappingDto[] ToMappingDtoArray(this IEnumerable<Mapping> mappings)
        {
            Guard.NotNull(mappings, "mappings");

            return mappings.Select(x => x.ToMappingDto()).ToArray();
        }
    }
}

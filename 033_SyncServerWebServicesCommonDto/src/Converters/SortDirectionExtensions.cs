/*
 * Maps the two sort directions between the DTO enum and the domain enum in both directions, one to
 * one. Any value outside Ascending and Descending throws ArgumentOutOfRangeException and is never
 * passed through.
 */
using System;
using Sync.Common.Entities;

namespace Sync.Server.WebServices.Common.Dto.Converters
{
    /// <summary>
    /// Extension methods for <see cref="SortDirectionDto"/>.
    /// </summary>
    public static class SortDirectionExtensions
    {
        /// <summary>
        /// Converts DTO object into entity.
        /// </summary>
        public static SortDirection ToEntity(this SortDirectionDto sortDirection)
        {
            // Ascending and Descending map to members of the same name on the other side; an
            // integer cast to an undefined value falls to the default.
            switch (sortDirection)
            {
                case SortDirectionDto.Ascending:
                    return SortDirection.Ascending;

                case SortDirectionDto.Descending:
                    return SortDirection.Descending;

                default:
                    throw new ArgumentOutOfRangeException("sortDirection");
            }
        }

        /// <summary>
        /// Converts entity object into DTO.
        /// </summary>
        public static SortDirectionDto ToDto(this SortDirection sortDirection)
        {
            // This mirrors ToEntity case for case, so a direction survives a round trip unchanged.
            switch (sortDirection)
            {
                case SortDirection.Ascending:
                    return SortDirectionDto.Ascending;
                    
                case SortDirection.Descending:
                    return SortDirectionDto.Descending;

                default:
                    throw new ArgumentOutOfRangeException("sortDirection");
            }
        }
    }
}
